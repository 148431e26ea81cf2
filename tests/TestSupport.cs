using System;
using System.IO;
using System.Linq;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using Microsoft.Data.Sqlite;
using Xunit;

// The program writes to the process's console, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientMigrator.Tests
{
    public static class TestSupport
    {
        public const string SourceFileName = "source.sdf";

        /// <summary>
        /// A new folder holding the sample source database, built from stubs/SampleSource/*.sql in name order,
        /// then changed by the SQL if any.
        /// </summary>
        public static string CreateSampleSource(string change = null)
        {
            var folder = Directory.CreateTempSubdirectory("migrator-").FullName;
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ClientMigrator.sln")))
                root = Path.GetDirectoryName(root);
            using (var connection = new SqliteConnection($"Data Source={Path.Combine(folder, SourceFileName)};Pooling=False"))
            {
                connection.Open();
                var files = Directory.GetFiles(Path.Combine(root, "stubs", "SampleSource"), "*.sql").OrderBy(f => f, StringComparer.Ordinal);
                foreach (var sql in files.Select(File.ReadAllText).Append(change).Where(x => x != null))
                {
                    using var command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            return folder;
        }

        /// <summary>The command line of `migrate` on the source in the folder, the migrated database written there too.</summary>
        public static string[] MigrateArguments(string folder) => new[]
        {
            "migrate",
            "LoggingDataDirectory=" + folder,
            "TemporaryDataDirectory=" + Path.Combine(folder, "temp"),
            "UserDataDirectory=" + SourceFileName,
        };

        /// <summary>The migrated database that `migrate` left in the folder.</summary>
        public static string TargetDatabasePath(string folder) => Directory.GetFiles(folder, "*Core.db").Single();

        /// <summary>Runs the program's entry point with the arguments; returns its exit code and all it wrote.</summary>
        public static (int ExitCode, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            var standardOutput = Console.Out;
            var standardError = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            MigrationResult.Completed = false;
            try
            {
                var exitCode = (int)typeof(ApplicationController).Assembly.EntryPoint.Invoke(null, new object[] { args });
                return (exitCode, output.ToString());
            }
            finally
            {
                Console.SetOut(standardOutput);
                Console.SetError(standardError);
            }
        }
    }
}
