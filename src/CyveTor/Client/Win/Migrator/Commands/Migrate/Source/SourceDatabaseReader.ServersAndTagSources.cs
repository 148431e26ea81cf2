/*
 * Reads migration source data from a SQL Server Compact database: server records, tag shortcuts,
 * and the JSON documents of instances that belong to enabled tag sources. Each reader is a lazy
 * iterator that opens its own connection through OpenConnection and yields one object per row,
 * either mapped by column position or deserialized from the Data column. Nothing runs until
 * enumeration starts, so the connection stays open while the caller iterates and is disposed when
 * enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns every row of the Server table, with no filter or ordering.
        /// </summary>
        public IEnumerable<SourceServer> ReadServers(CancellationToken token)
        {
            using (SqlCeConnection db = OpenConnection(token))
            {
                // The row indexes below follow this column order, so a reordered SELECT changes
                // which column each property gets.
                foreach (object[] row in db.ExecuteReader(@"
SELECT Id, Title, ServerUrl, PublicKey, AuthenticationId, LastServerId, ConnectionState, UserPreferences, RowVersion, UtcCreated, UtcModified
FROM Server"))
                {
                    // These are unboxing casts, so each stored value must be exactly the listed
                    // type; for example, a column returned as int would throw InvalidCastException
                    // here during enumeration.
                    yield return new SourceServer
                    {
                        Id = (long)row[0],
                        Title = (string)row[1],
                        ServerUrl = (string)row[2],
                        PublicKey = (string)row[3],
                        AuthenticationId = (long?)row[4],
                        LastServerId = (string)row[5],
                        ConnectionState = (string)row[6],
                        UserPreferences = (string)row[7],
                        RowVersion = (long)row[8],
                        UtcCreated = (DateTime)row[9],
                        UtcModified = (DateTime)row[10]
                    };
                }
            }
        }

        /// <summary>
        /// Each row links a tag, by TagId, to a KeyCode string; all rows are returned, with no
        /// filter.
        /// </summary>
        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken token)
        {
            using (SqlCeConnection db = OpenConnection(token))
            {
                foreach (object[] row in db.ExecuteReader(@"
SELECT Id, TagId, KeyCode
FROM TagShortcut"))
                {
                    yield return new SourceTagShortcut
                    {
                        Id = (long)row[0],
                        TagId = (long)row[1],
                        KeyCode = (string)row[2]
                    };
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstanceDocuments(
            CancellationToken token)
        {
            // Inside an iterator, this check runs on the first MoveNext rather than at the call,
            // so a token cancelled before enumeration starts stops the read.
            token.ThrowIfCancellationRequested();
            using (SqlCeConnection db = OpenConnection(token))
            {
                // The joins keep only documents whose Id matches a TagSourceInstance Id and whose
                // tag source has IsEnabled = 1; any other document is skipped.
                foreach (object[] row in db.ExecuteReader(
@"SELECT  Data
FROM TagSourceInstanceDocument
INNER JOIN TagSourceInstance ON TagSourceInstance.Id = TagSourceInstanceDocument.Id
INNER JOIN TagSource ON TagSource.Id = TagSourceInstance.TagSourceId
WHERE TagSource.IsEnabled = 1"))
                {
                    // Each row is deserialized on its own, so malformed JSON throws partway
                    // through enumeration, after earlier documents were already yielded.
                    yield return JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(
                        (string) row[ 0 ]);
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument> ReadTagSourceInstanceCacheDocuments(
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            using (SqlCeConnection db = OpenConnection(token))
            {
                // Uses the same enabled-tag-source filter as ReadTagSourceInstanceDocuments,
                // applied to the cache table.
                foreach (object[] row in db.ExecuteReader(
@"SELECT  Data
FROM TagSourceInstanceCacheDocument
INNER JOIN TagSourceInstance ON TagSourceInstance.Id = TagSourceInstanceCacheDocument.Id
INNER JOIN TagSource ON TagSource.Id = TagSourceInstance.TagSourceId
WHERE TagSource.IsEnabled = 1"))
                {
                    yield return JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(
                        (string) row[ 0 ]);
                }
            }
        }
    }
}
