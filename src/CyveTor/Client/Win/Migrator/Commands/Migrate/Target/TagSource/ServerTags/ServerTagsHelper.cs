/*
 * Converts a server tag source instance for the target. It returns null when the source settings'
 * appId differs from the migration's AppId. Otherwise it replaces the document's settings with a
 * new ServerTagSourceSettings built from an empty string and returns the same, now changed,
 * document.
 */
using Finkit.ManicTime.Shared;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    public static class ServerTagsHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, MigrationInfo migrationInfo)
        {
            SourceServerTagSourceSettings sourceSettings = (SourceServerTagSourceSettings) document.Settings.ConvertTo(typeof(SourceServerTagSourceSettings));
            ServerTagSourceSettings serverTagSourceSettings;

            // Ids are compared with ==, so a null on only one side counts as a mismatch and also
            // returns null.
            if (!(migrationInfo.AppId == sourceSettings.appId)) {
                return null;
            } else {
                serverTagSourceSettings = new ServerTagSourceSettings(string.Empty);
            }
            document.Settings = serverTagSourceSettings.GetExpandoObject();
            return document;
        }
    }
}
