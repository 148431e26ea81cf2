using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The time entries the integration created for one project on one day; Date is Unix time.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public string[] PluginOwnedTimeEntryIds { get; set; }

        public long Date { get; set; }

        public string ProjectId { get; set; }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }
    }
}
