/*
 * Reads folder and group rows from the source SQL Server Compact database and turns each row into
 * a SourceFolder or SourceGroup. Each method is an iterator: only when enumeration starts does it
 * open its own connection through OpenConnection, inside a log scope. It then streams rows from
 * ExecuteReader and disposes the connection when enumeration ends or the enumerator is disposed.
 * Cancellation is checked once after opening and again before each row is yielded, so cancelling
 * the token stops a partly consumed sequence with an exception.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns folders whose key is in folderNames and whose joined UserTag has null KeyField1,
        /// KeyField2 and KeyField3; the match is made in SQL against the folder key column.
        /// </summary>
        public IEnumerable<SourceFolder> All(CancellationToken cancelToken, string[] folderNames)
        {
            using (LogScope.Begin("Reading source folders", null))
            using (SqlCeConnection connection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();

                // Builds one named parameter per value, numbered by position: for {"A","B"} this
                // gives @Name0 and @Name1, which the query lists as IN (@Name0,@Name1), so the
                // values travel as parameters rather than in the SQL text.
                KeyValuePair<string, object>[] parameters = folderNames
                    .Select((name, index) => new KeyValuePair<string, object>("@Name" + index, name))
                    .ToArray();

                string folderQuery = @"SELECT f.[key], f.ParentKey, ut.[Key], ut.IsPrimaryTag, at.[Key], at.ActiveColor, at.InactiveColor 
                                    FROM [Folder] f 
                                    JOIN UserTag ut ON f.UserTagKey = ut.[Key]
                                    JOIN ActiveTagProperties at ON f.ColorKey = at.[Key]
                                    WHERE ut.KeyField1 IS NULL AND ut.KeyField2 IS NULL AND ut.KeyField3 IS NULL
                                    AND f.[key] IN (" + string.Join(",", parameters.Select(p => p.Key)) + ")";

                foreach (object[] values in connection.ExecuteReader(folderQuery, parameters))
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // Only the first four selected columns feed the folder: folder key, parent key
                    // (null when absent), tag key, and the tag's IsPrimaryTag value read as a
                    // string.
                    yield return new SourceFolder(
                        values[0].ParseToString(),
                        values[1].ParseToStringOrDefault(null),
                        values[2].ParseToString(),
                        values[3].ParseToStringOrDefault(null));
                }
            }
        }

        /// <summary>
        /// Returns the groups whose ParentKey is one of groupIds, meaning the children of those
        /// groups, not the groups that have those keys.
        /// </summary>
        public IEnumerable<SourceGroup> All(CancellationToken cancelToken, int[] groupIds)
        {
            using (LogScope.Begin("Reading source groups", null))
            using (SqlCeConnection connection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();

                // The integer ids are written straight into the SQL text, so {3,7} becomes
                // ParentKey IN (3,7), and ExecuteReader gets no parameters.
                string groupsQuery = $@"SELECT [Key], ParentKey, UserTagKey, ActiveColor, InactiveColor, Duration, DisplayName, TextData, DeleteWhenNotUsed, SkipColor
                                     FROM [Group] 
                                     WHERE ParentKey IN ({string.Join(",", groupIds)})";

                foreach (object[] values in connection.ExecuteReader(groupsQuery))
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // Indexes follow the SELECT column order: key, parent, tag key, two colors,
                    // duration, display name, text data and two flags; nullable text columns fall
                    // back to null.
                    yield return new SourceGroup(
                        values[0].ParseToString(),
                        values[1].ParseToStringOrDefault(null),
                        values[2].ParseToString(),
                        values[3].ParseToColor(),
                        values[4].ParseToColor(),
                        values[5].ParseToTimeSpan(),
                        values[6].ParseToStringOrDefault(null),
                        values[7].ParseToStringOrDefault(null),
                        values[8].ParseToBoolean(),
                        values[9].ParseToBoolean());
                }
            }
        }

        /// <summary>
        /// Builds the same SourceGroup rows as the id-based overload, but matches each group's own
        /// Key column against groupNames, using the numbered-parameter scheme of the folder query.
        /// </summary>
        public IEnumerable<SourceGroup> AllByNames(CancellationToken cancelToken, string[] groupNames)
        {
            using (LogScope.Begin("Reading source groups", null))
            using (SqlCeConnection connection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();

                KeyValuePair<string, object>[] parameters = groupNames
                    .Select((name, index) => new KeyValuePair<string, object>("@Name" + index, name))
                    .ToArray();

                string groupQuery = @"SELECT [Key], ParentKey, UserTagKey, ActiveColor, InactiveColor, Duration, DisplayName, TextData, DeleteWhenNotUsed, SkipColor
                                     FROM [Group] 
                                     WHERE [Key] IN (" + string.Join(",", parameters.Select(p => p.Key)) + ")";

                foreach (object[] values in connection.ExecuteReader(groupQuery, parameters))
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // This mapping repeats the one in the id-based overload, so a change to the
                    // shared column list has to be made in both SELECTs and both constructor
                    // calls.
                    yield return new SourceGroup(
                        values[0].ParseToString(),
                        values[1].ParseToStringOrDefault(null),
                        values[2].ParseToString(),
                        values[3].ParseToColor(),
                        values[4].ParseToColor(),
                        values[5].ParseToTimeSpan(),
                        values[6].ParseToStringOrDefault(null),
                        values[7].ParseToStringOrDefault(null),
                        values[8].ParseToBoolean(),
                        values[9].ParseToBoolean());
                }
            }
        }
    }
}
