using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// The recent search texts of each timeline, keyed by the target timeline key.
    /// </summary>
    public class RecentSearches
    {
        public Dictionary<string, string[]> TimelineSearches { get; set; }

        public RecentSearches(Dictionary<string, string[]> timelineSearches)
        {
            TimelineSearches = timelineSearches;
        }
    }
}
