namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Where the migration reads from, registered by the configuration step for the steps after it.
    /// </summary>
    public class MigrateConfiguration
    {
        public MigrateConfiguration(string sourceDatabasePath, string userDataDirectory)
        {
            SourceDatabasePath = sourceDatabasePath;
            UserDataDirectory = userDataDirectory;
        }

        public string SourceDatabasePath { get; }

        public string UserDataDirectory { get; }
    }
}
