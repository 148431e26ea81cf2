/*
 * Turns a source FreshBooks tag source instance into the target settings shape. The source
 * settings are read from the document's expando and copied field by field. Every daily per-project
 * document is read from the source database and mapped to the target document type. The new
 * settings then replace the old expando on the same document object, which is returned, so the
 * caller's argument is changed in place.
 */
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public static class FreshBooksHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            SourceFreshBooksTagSourceSettings sourceSettings = (SourceFreshBooksTagSourceSettings) document.Settings.ConvertTo(typeof(SourceFreshBooksTagSourceSettings));
            // Select is lazy, so the database read and mapping run only when ToArray is called in
            // the initializer below.
            var dailyDocuments = sourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken).Select(x => CreateDocument(x));
            var targetSettings = new FreshBooksTagSourceSettings()
            {
                EnableRounding = sourceSettings.EnableRounding,
                FreshBooksOAuthCredentials = sourceSettings.FreshBooksOAuthCredentials,
                GroupByOption = sourceSettings.GroupByOption,
                LastWorkUpdateFrom = sourceSettings.LastWorkUpdateFrom,
                LastWorkUpdateTo = sourceSettings.LastWorkUpdateTo,
                NeverRoundToZero = sourceSettings.NeverRoundToZero,
                ProjectModelItems = sourceSettings.ProjectModelItems,
                RoundingOption = sourceSettings.RoundingOption,
                RoundingPrecisionInMinutes = sourceSettings.RoundingPrecisionInMinutes,
                Documents = dailyDocuments.ToArray()
            };
            // This overwrites the source-shaped settings on the passed document rather than
            // building a new document.
            document.Settings = targetSettings.GetExpandoObject();
            return document;
        }

        /// <summary>
        /// Index joins the source Date's own string form and the ProjectId with an underscore. That
        /// matches the order GetDate and GetProjectId read, but no Unix-time conversion is applied
        /// here.
        /// </summary>
        private static FreshBooksDailyTimeEntryPerProjectDocument CreateDocument(SourceFreshBooksDailyTimeEntryPerProjectDocument sourceDocument)
        {
            return new FreshBooksDailyTimeEntryPerProjectDocument
            {
                PluginOwnedTimeEntryIds = sourceDocument.PluginOwnedTimeEntryIds,
                Index = sourceDocument.Date + "_" + sourceDocument.ProjectId
            };
        }
    }
}
