/*
 * Reads migration source data from a SQL Server Compact database, opening a separate connection
 * per call through OpenConnection with the class's connectionString. Three settings readers take
 * one JSON column from the Settings table and deserialize it with Json.NET. The collection readers
 * are iterator methods that map one row at a time into Source* objects. Their trace scope,
 * connection and reader stay open until the caller finishes or disposes the enumeration.
 * GetSequenceValue runs a parameterized scalar query for one named counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Common.SqlCe.Helpers;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns null when the scalar read of PomodoroSettingsJson comes back null; otherwise the
        /// JSON is deserialized into a new SourceLastPomodoroTag.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetLastPomodoroTag"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // Checked again after opening, so a cancellation raised while the connection was
                // opening stops the call before the query runs.
                cancellationToken.ThrowIfCancellationRequested();

                // Settings is read as a one-row table: only the first returned row's column is
                // used.
                const string sql = @"select top 1
                                        PomodoroSettingsJson
                                     from Settings";

                string json = connection.ExecuteScalar<string>(sql);
                // Json.NET's DeserializeObject throws ArgumentNullException for a null string, so
                // this guard turns an absent value into a null result instead.
                if (json == null)
                {
                    return null;
                }

                // Malformed JSON raises a Json.NET exception out of this method. Properties
                // missing from the JSON keep their default values on the created object.
                return JsonConvert.DeserializeObject<SourceLastPomodoroTag>(json);
            }
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag, reading the SearchJson column instead.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetRecentSearches"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                const string sql = @"select top 1
                                        SearchJson
                                     from Settings";

                string json = connection.ExecuteScalar<string>(sql);
                if (json == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<SourceRecentSearches>(json);
            }
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag, reading the QuickBooksExportJson column.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetQuickBooksExportSettings"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The square brackets are SQL identifier quoting, so the column name reads the
                // same as the unbracketed ones above.
                const string sql = @"select top 1
                                        [QuickBooksExportJson]
                                     from Settings";

                string json = connection.ExecuteScalar<string>(sql);
                if (json == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(json);
            }
        }

        /// <summary>
        /// Timelines are yielded in ascending TimelineControlOrder. Because this is an iterator,
        /// nothing here runs until the caller first calls MoveNext, and the connection is released
        /// only when the enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelinesInControlOrder(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetTimelinesInControlOrder"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // Inside an iterator this runs on the first MoveNext rather than at the call, so
                // an already cancelled token surfaces when enumeration starts.
                cancellationToken.ThrowIfCancellationRequested();

                // Each row arrives as an object array whose positions follow the select list, so
                // the record indexes below must change together with the column order.
                using (IEnumerator<object[]> enumerator = connection.ExecuteReader(@"select
																					TimelineName,
																					TimelineFullName,
																					IsDefaultTimeline,
                                                                                    ShowTimelineTree,
                                                                                    ShowTimesInLocalTimeZone,
                                                                                    WindowTitles,
                                                                                    IsArchived,
                                                                                    FavoriteType,
																					IsDeleted
                                                                                from Timelines
                                                                                order by TimelineControlOrder").GetEnumerator())
                {
                    // The token is checked before each row is mapped. Cancelling therefore stops
                    // the loop with an OperationCanceledException at the next row.
                    while (enumerator.MoveNext())
                    {
                        object[] record = enumerator.Current;

                        cancellationToken.ThrowIfCancellationRequested();

                        string timelineName = (string)record[0];
                        string timelineFullName = (string)record[1];
                        bool isDefaultTimeline = (bool)record[2];
                        // Database nulls are compared with null rather than DBNull.Value, so these
                        // two nullable columns rely on the reader yielding null for them. For
                        // example, a null ShowTimelineTree becomes a null bool?, and a stored true
                        // becomes true.
                        bool? showTimelineTree = record[3] == null ? (bool?)null : (bool)record[3];
                        bool? showTimesInLocalTimeZone = record[4] == null ? (bool?)null : (bool)record[4];
                        // Unboxing null into bool throws NullReferenceException. WindowTitles,
                        // IsArchived, IsDefaultTimeline and IsDeleted must therefore be non-null
                        // in every row.
                        bool windowTitles = (bool)record[5];
                        bool isArchived = (bool)record[6];
                        // Unboxing to an enum succeeds only when the stored value's boxed type is
                        // the enum's underlying type. An int column with the value 2 becomes the
                        // TimelineFavoriteType member whose value is 2, even if no member is
                        // declared for it.
                        TimelineFavoriteType favoriteType = (TimelineFavoriteType)record[7];
                        bool isDeleted = (bool)record[8];

                        yield return new SourceTimeline(
                            timelineName,
                            timelineFullName,
                            isDefaultTimeline,
                            showTimelineTree,
                            showTimesInLocalTimeZone,
                            windowTitles,
                            isArchived,
                            favoriteType,
                            isDeleted);
                    }
                }
            }
        }

        /// <summary>
        /// Documents are yielded sorted by SourceName and then SourcePath. Only the names and the
        /// tag are carried into the result.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetTagSourceInstanceDocuments"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            using (IEnumerator<object[]> enumerator = connection.ExecuteReader(@"select
                                                                                    SourceName,
																					SourcePath,
																					TagName,
																					DateCreatedUtc
                                                                                from TagSourceDocuments
                                                                                order by
                                                                                    SourceName,
																					SourcePath").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    object[] record = enumerator.Current;
                    string sourceName = (string)record[0];
                    string sourcePath = (string)record[1];
                    string tagName = (string)record[2];
                    SqlCeDateTimeHelper.ParseUtc(record[3]);

                    yield return new SourceTagSourceInstanceDocument(sourceName, sourcePath, tagName);

                    // The token is checked after the yield, which resumes when the consumer asks
                    // for the next row. Cancelling while the caller works on one document stops
                    // before the following row is read.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Cache rows are yielded sorted by SourceName and SourcePath. The JsonDocument text is
        /// passed through unparsed.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetTagSourceInstanceCacheDocuments"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            using (IEnumerator<object[]> enumerator = connection.ExecuteReader(
                @"select
                     SourceName
                    ,SourcePath
                    ,JsonDocument
                    ,DateModifiedUtc
                    ,DateImportedUtc
                    ,DateCreatedUtc
                from TagSourceCache
                order by
                    SourceName,
                    SourcePath").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    object[] record = enumerator.Current;
                    string sourceName = (string)record[0];
                    string sourcePath = (string)record[1];
                    string jsonDocument = (string)record[2];

                    SqlCeDateTimeHelper.ParseUtc(record[3]);
                    SqlCeDateTimeHelper.ParseUtc(record[4]);
                    SqlCeDateTimeHelper.ParseUtc(record[5]);

                    yield return new SourceTagSourceInstanceCacheDocument(sourceName, sourcePath, jsonDocument);

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Servers are yielded in Name order. Each SourceServer is built from the username, update
        /// time and timestamp hash only.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetServers"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            using (IEnumerator<object[]> enumerator = connection.ExecuteReader(
                @"select
                     Name
                    ,BaseUrl
                    ,Username
                    ,DateUpdateUtc
                    ,TimestampHash
                from Servers
                order by
                    Name").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    object[] record = enumerator.Current;
                    string username = (string)record[2];
                    // Value on the nullable result throws InvalidOperationException when ParseUtc
                    // yields null, so every Servers row needs a DateUpdateUtc.
                    var dateUpdateUtc = SqlCeDateTimeHelper.ParseUtc(record[3]).Value;
                    string timestampHash = (string)record[4];

                    yield return new SourceServer(username, dateUpdateUtc, timestampHash);

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Instance documents are yielded in ServerName order with their raw Document text, the
        /// ConvertedIntoLink flag, the update time and the timestamp hash.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetServerDocuments"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            using (IEnumerator<object[]> enumerator = connection.ExecuteReader(
                @"select
                     ServerName
                    ,Document
                    ,ConvertedIntoLink
                    ,DateUpdatedUtc
                    ,TimestampHash
                from ServerInstanceDocuments
                order by ServerName").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    object[] record = enumerator.Current;
                    string serverName = (string)record[0];
                    var document = (string)record[1];
                    // ConvertedIntoLink must be non-null, since unboxing null into bool throws.
                    bool convertedIntoLink = (bool)record[2];
                    // As in GetServers, a null DateUpdatedUtc makes Value throw, which ends the
                    // enumeration.
                    var dateUpdateUtc = SqlCeDateTimeHelper.ParseUtc(record[3]).Value;
                    string timestampHash = (string)record[4];

                    yield return new SourceServerDocument(serverName, document, convertedIntoLink, dateUpdateUtc, timestampHash);

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Shares are yielded sorted by TimelineName, ServerName and Username, so all shares of one
        /// timeline arrive together.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetTimelineShares"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            using (IEnumerator<object[]> enumerator = connection.ExecuteReader(
                @"select
                     TimelineName
                    ,ServerName
                    ,Username
                    ,ConvertedIntoLink
                from TimelineShareDocuments
                order by
                    TimelineName
                   ,ServerName
                   ,Username").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    object[] record = enumerator.Current;
                    string timelineName = (string)record[0];
                    string serverName = (string)record[1];
                    string username = (string)record[2];

                    yield return new SourceTimelineShare(timelineName, serverName, username);

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// The query has no order by, so rows come back in whatever order the database engine
        /// returns them.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments"))
            using (var connection = OpenConnection(cancellationToken))
            using (var enumerator = connection.ExecuteReader(
                    @"select
                          Data
                    from FreshBooksDailyTimeEntryPerProjectDocuments").GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var record = enumerator.Current;
                    // Data holds JSON that is handed unparsed to the document, so its format is
                    // checked, if at all, by whoever reads the document.
                    var json = (string)record[0];
                    var document = new SourceFreshBooksDailyTimeEntryPerProjectDocument(json);
                    yield return document;

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Returns the Value stored for the sequence row whose Name matches. The int? type lets a
        /// null scalar result pass through to the caller.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            // The sequence name is part of the trace label. For a name such as Tags, the label
            // reads SourceDatabaseReader.GetSequenceValue(Tags), and a null name leaves the
            // parentheses empty.
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.GetSequenceValue(" + sequenceName + ")"))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                const string sql = @"select top 1
                                Value
                            from Sequences
                            where Name = @Name";

                // The name is bound as the @Name parameter instead of being concatenated into the
                // SQL, so its text is never parsed as SQL.
                int? result = connection.ExecuteScalar<int?>(sql,
                    new KeyValuePair<string, object>("Name", sequenceName));
                return result;
            }
        }

        /// <summary>
        /// Each call creates and opens a new connection, which the caller owns and must dispose.
        /// Every reader here does so with a using block. The trace scope closes when this method
        /// returns, while the connection stays open.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using (TraceScope.StartLevel(4, "SourceDatabaseReader.OpenConnection"))
            {
                // Checking before construction means an already cancelled token never opens the
                // database file.
                cancellationToken.ThrowIfCancellationRequested();

                SqlCeConnection connection = new SqlCeConnection(connectionString);
                // Any failure to open propagates to the calling reader before its query runs.
                connection.Open();
                return connection;
            }
        }
    }
}
