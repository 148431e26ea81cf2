using System.IO;
using Xunit;

namespace ClientMigrator.Tests
{
    public class StartTests
    {
        [Fact]
        public void HelpPrintsTheUsageOfBothCommands()
        {
            var (exitCode, output) = TestSupport.Run("help");

            Assert.Equal(0, exitCode);
            Assert.Contains("migrate [Name=Value ...]", output);
        }

        [Fact]
        public void UnknownCommandIsRejected()
        {
            var (exitCode, output) = TestSupport.Run("export");

            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown command: export", output);
        }

        [Fact]
        public void MigrateWritesTheTargetDatabase()
        {
            var folder = TestSupport.CreateSampleSource();

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.True(exitCode == 0, output);
            Assert.Contains("Copying source database done", output);
            Assert.Contains("Overall migration state: 100%", output);
            Assert.Contains("Migration completed", output);
            Assert.True(new FileInfo(TestSupport.TargetDatabasePath(folder)).Length > 0);
        }

        [Fact]
        public void MigrateWithoutSourceFails()
        {
            var folder = Directory.CreateTempSubdirectory("migrator-").FullName;

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.Equal(1, exitCode);
            Assert.Contains($"Source database {Path.Combine(folder, TestSupport.SourceFileName)} do not exists", output);
            Assert.Empty(Directory.GetFiles(folder, "*Core.db"));
        }
    }
}
