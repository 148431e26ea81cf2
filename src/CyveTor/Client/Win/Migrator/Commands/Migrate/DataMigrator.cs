using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Reads the configuration that identifies the source database before the source is copied, opened as the
    /// migration's reader opens it.
    /// </summary>
    public class DataMigrator
    {
        private readonly string sourceDatabasePath;
        private readonly string userDataDirectory;

        public DataMigrator(string sourceDatabasePath, string userDataDirectory)
        {
            this.sourceDatabasePath = sourceDatabasePath;
            this.userDataDirectory = userDataDirectory;
        }

        public void MigrateUsersConfiguration(CancellationToken cancellationToken)
        {
            var databaseSettings = new SourceDatabaseReader(sourceDatabasePath, userDataDirectory).GetDatabaseSettings(cancellationToken);
            if (databaseSettings == null)
                return;
            ConsoleWriter.WriteEntry(new ConsoleEntry.Info($"Source database {databaseSettings.DatabaseId}, instance {databaseSettings.InstanceName}"));
        }
    }
}
