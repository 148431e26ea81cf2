/*
 * Holds one timeline share read from the source: settable ids, flags and key, and names fixed at
 * construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// A timeline shared on a server, as read from the source.
    /// </summary>
    public class SourceTimelineShare
    {
        /// <summary>
        /// Leaves the get-only TimelineName, ServerName and Username null.
        /// </summary>
        public SourceTimelineShare()
        {
        }

        public SourceTimelineShare(string timelineName, string serverName, string username)
        {
            TimelineName = timelineName;
            ServerName = serverName;
            Username = username;
        }

        public int Id { get; set; }

        public int TimelineId { get; set; }

        public bool IsPublic { get; set; }

        public bool AllowRenaming { get; set; }

        public string Key { get; set; }

        public string TimelineName { get; }

        public string ServerName { get; }

        public string Username { get; }
    }
}
