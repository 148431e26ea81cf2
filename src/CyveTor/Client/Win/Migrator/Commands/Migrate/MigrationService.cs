/*
 * An implementation of IMigrationService that has no members.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrationService : IMigrationService
    {
    }
}
