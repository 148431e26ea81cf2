/*
 * Always supplies the fixed schema name skypecalls and reports success.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            schemaName = "skypecalls";
            return true;
        }
    }
}
