using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A document a server instance stored in the source, as read from ServerInstanceDocuments or
    /// from the JSON payload of ServerDocument.
    /// </summary>
    public class SourceServerDocument
    {
        public SourceServerDocument()
        {
        }

        public SourceServerDocument(string serverName, string document, bool convertedIntoLink, DateTime dateUpdateUtc, string timestampHash)
        {
            ServerName = serverName;
            Document = document;
            ConvertedIntoLink = convertedIntoLink;
            DateUpdateUtc = dateUpdateUtc;
            TimestampHash = timestampHash;
        }

        public int Id { get; set; }
        public string ServerName { get; set; }
        public string Document { get; set; }
        public bool ConvertedIntoLink { get; set; }
        public DateTime DateUpdateUtc { get; set; }
        public string TimestampHash { get; set; }
    }
}
