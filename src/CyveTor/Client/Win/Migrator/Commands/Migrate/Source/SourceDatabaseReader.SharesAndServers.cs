/*
 * Reads timeline shares, server rows and server documents from the source database as lazy
 * sequences, one row per yielded object. Each method checks cancellation, opens its own connection
 * through OpenConnection and keeps it open until the caller finishes or abandons enumeration, so
 * rows stream rather than load at once. Columns are read by position, so the SELECT column order
 * must match the row indexes.
 */
using System.Collections.Generic;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;
using Shared.Storage.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    ///     Provides raw access to sql ce database.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        ///     Reads <see cref="SourceTimelineShare" />.
        /// </summary>
        public IEnumerable<SourceTimelineShare> ReadTimelineShares(CancellationToken cancellationToken = default)
        {
            const string query = "SELECT TimelineShareID, TimelineID, IsPublic, AllowRenaming, [Key] FROM TimelineShare";

            // Because the method is an iterator, this check runs when enumeration starts, not when
            // the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (var conn = OpenConnection(cancellationToken))
            {
                // Disposing the enumerator early, for example by breaking out of a foreach, still
                // disposes the connection through the using block.
                foreach (object[] row in conn.ExecuteReader(query))
                {
                    // The two flags are true only when the stored integer is exactly 1; 0 or any
                    // other value gives false.
                    yield return new SourceTimelineShare
                    {
                        Id = row[0].ToInt(),
                        TimelineId = row[1].ToInt(),
                        IsPublic = row[2].ToInt() == 1,
                        AllowRenaming = row[3].ToInt() == 1,
                        Key = row[4].ToText()
                    };
                }
            }
        }

        /// <summary>
        ///     Reads <see cref="SourceServer" />.
        /// </summary>
        public IEnumerable<SourceServer> GetServer(CancellationToken cancellationToken = default)
        {
            const string query = "SELECT ServerID, UserID, LastActivityDate, LastTagListUpdate, AllowPublicTagList, Salt, ApproveTagsMode FROM Server";

            cancellationToken.ThrowIfCancellationRequested();
            using (var conn = OpenConnection(cancellationToken))
            {
                foreach (object[] row in conn.ExecuteReader(query))
                {
                    // ApproveTagsMode casts the stored integer straight to the enum, so the
                    // numbers in the table must match the enum's member values.
                    yield return new SourceServer
                    {
                        ServerId = row[0].ToText(),
                        UserId = row[1].ToInt(),
                        LastActivityDate = row[2].ToDateTimeNullable(),
                        LastTagListUpdate = row[3].ToDateTimeNullable(),
                        AllowPublicTagList = row[4].ToBool(),
                        ApproveTagsMode = (ApproveServerTagsType) row[6].ToInt()
                    };
                }
            }
        }

        /// <summary>
        ///     Reads <see cref="SourceServerDocument" />.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocument(CancellationToken cancellationToken = default)
        {
            const string query = "SELECT ServerDocumentID, Payload, IsUploaded FROM ServerDocument";

            cancellationToken.ThrowIfCancellationRequested();
            using (var conn = OpenConnection(cancellationToken))
            {
                foreach (object[] row in conn.ExecuteReader(query))
                {
                    // The Payload column holds the whole document as JSON; every field comes from
                    // it except Id.
                    var document = JsonConvert.DeserializeObject<SourceServerDocument>(row[1].ToText());
                    // Overwrites any Id that came from the JSON, so the row's ServerDocumentID key
                    // always wins.
                    document.Id = row[0].ToInt();

                    yield return document;
                }
            }
        }
    }
}
