/*
 * Runs the program through TestSupport.Run and checks its exit code and console text for help, an
 * unknown command, a full migration, progress reporting and a missing source. Each migration test
 * makes its own folder, so the tests do not depend on one another.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ClientMigrator.Tests
{
    public class StartTests
    {
        [Fact]
        public void HelpPrintsTheUsageOfBothCommands()
        {
            // "help" exits with 0, and its text includes the usage line of migrate.
            var (exitCode, output) = TestSupport.Run("help");

            Assert.Equal(0, exitCode);
            Assert.Contains("migrate [Name=Value ...]", output);
        }

        [Fact]
        public void UnknownCommandIsRejected()
        {
            // Any other command word exits with 1 and echoes the word back.
            var (exitCode, output) = TestSupport.Run("export");

            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown command: export", output);
        }

        [Fact]
        public void MigrateWritesTheTargetDatabase()
        {
            var folder = TestSupport.CreateSampleSource();

            // The source may be open elsewhere while it is copied.
            int exitCode;
            string output;
            // The handle lets others read and write and stays open for the whole run, so the
            // migration must be able to read the source while it is held.
            using (File.Open(Path.Combine(folder, TestSupport.SourceFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.True(exitCode == 0, output);
            Assert.Contains("Copying source database done", output);
            Assert.Contains("Migration completed", output);
            // The finished database is moved out of the work folder, holding the first step's and the last step's data.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "temp"), "*Core.db*"));
            using var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            // Both row counts are joined into one string, so a single scalar checks 4 ViewTimeline
            // rows and 2 TagCombinationLists rows.
            command.CommandText = "SELECT (SELECT count(*) FROM ViewTimeline) || ' ' || (SELECT count(*) FROM TagCombinationLists)";
            Assert.Equal("4 2", command.ExecuteScalar());
        }

        [Fact]
        public void OverallProgressOfBothStepsOnlyRisesTo100()
        {
            // A hundred more computer-usage activities leave the first (applications) timeline a share below the copy's 5%.
            var folder = TestSupport.CreateSampleSource(
                "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 100) " +
                "INSERT INTO Activities SELECT 1000 + i, 3, 'Active', '2024-03-05 09:00:00', '2024-03-05 09:01:00', 10, NULL, NULL, NULL FROM n;");

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.True(exitCode == 0, output);
            // Collects every reported percentage in the order it was printed.
            var percentages = Regex.Matches(output, @"Overall migration state: (\d+)%").Select(x => int.Parse(x.Groups[1].Value)).ToArray();
            Assert.Equal(5, percentages[0]);
            // Comparing with a sorted copy requires the values never to fall; repeats are allowed.
            // For example, 5, 5, 40, 100 passes, while 5, 40, 30, 100 fails.
            Assert.Equal(percentages.OrderBy(x => x), percentages);
            Assert.Equal(100, percentages.Last());
        }

        [Fact]
        public void MigrateWithoutSourceFails()
        {
            // A fresh, empty temp folder, so the source file is absent.
            var folder = Directory.CreateTempSubdirectory("migrator-").FullName;

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.Equal(1, exitCode);
            // The error names the full path where the source was expected.
            Assert.Contains($"Source database {Path.Combine(folder, TestSupport.SourceFileName)} do not exists", output);
            // A failed start must leave no target database file behind in the folder.
            Assert.Empty(Directory.GetFiles(folder, "*Core.db"));
        }
    }
}
