using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The recent search texts of each timeline, keyed by the source timeline id, newest first.
    /// </summary>
    public class SourceRecentSearches
    {
        public Dictionary<int, string[]> TimelineSearches { get; set; }
    }
}
