using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A server the source client was connected to, in each of the shapes its readers fill: a
    /// Servers row, or a Server row read by ReadServers or by GetServer.
    /// </summary>
    public class SourceServer
    {
        public SourceServer()
        {
        }

        public SourceServer(string username, DateTime dateUpdateUtc, string timestampHash)
        {
            Username = username;
            DateUpdateUtc = dateUpdateUtc;
            TimestampHash = timestampHash;
        }

        public string Username { get; set; }
        public DateTime DateUpdateUtc { get; set; }
        public string TimestampHash { get; set; }

        public long Id { get; set; }
        public string Title { get; set; }
        public string ServerUrl { get; set; }
        public string PublicKey { get; set; }
        public long? AuthenticationId { get; set; }
        public string LastServerId { get; set; }
        public string ConnectionState { get; set; }
        /// <summary>
        /// The server settings as a JSON array of Key and Settings pairs.
        /// </summary>
        public string UserPreferences { get; set; }
        public long RowVersion { get; set; }
        public DateTime UtcCreated { get; set; }
        public DateTime UtcModified { get; set; }

        public string ServerId { get; set; }
        public int UserId { get; set; }
        public DateTime? LastActivityDate { get; set; }
        public DateTime? LastTagListUpdate { get; set; }
        public bool AllowPublicTagList { get; set; }
        public ApproveServerTagsType ApproveTagsMode { get; set; }
    }
}
