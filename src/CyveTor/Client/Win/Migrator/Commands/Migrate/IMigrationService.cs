namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// The migration's service handed to the source reader when it reads the server settings.
    /// </summary>
    public interface IMigrationService
    {
    }
}
