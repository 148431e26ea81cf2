/*
 * Reads timelines, folders, groups and group lists from the source through one lazy row reader,
 * which opens a fresh connection for each query. Row mappers pick columns by position, so each
 * query's column order must match its mapper. A group list takes one query for the list ids, then
 * one query per list for its group ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeline> ReadTimelines(CancellationToken cancellationToken)
        {
            const string query =
                "select Id, TypeName, DisplayName, DisplayOrder, GenericTypeName, SourceTypeName, SourceAddress, UpdateInterval, TextData from Timelines order by DisplayOrder";
            return GetTimelinesInternal(query, null, cancellationToken);
        }

        private IEnumerable<SourceTimeline> GetTimelinesInternal(string query, Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            return ReadRows(query, parameters, SourceTimeline.Map, cancellationToken);
        }

        /// <summary>
        /// Reads the Id, Name, Color and FolderKey columns of the folder queries.
        /// </summary>
        private IEnumerable<SourceFolder> GetFoldersInternal(string query, Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // The query must have at least eleven columns. Positions 0 and 6 must hold boxed ints,
            // since a direct cast throws on any other type, and a null color becomes 0.
            return ReadRows(query, parameters, row => new SourceFolder((int)row[0], (string)row[2], (int?)row[6] ?? 0, (string)row[10]), cancellationToken);
        }

        /// <summary>
        /// Reads the GroupId, FolderId and FolderKey columns of the group queries; a group is named by its key.
        /// </summary>
        private IEnumerable<SourceGroup> GetGroupsInternal(string query, Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // The key at position 2 is passed twice, and the folder id at position 1 may be null.
            return ReadRows(query, parameters, row => new SourceGroup((int)row[0], (string)row[2], 0, null, null, (int?)row[1], null, (string)row[2], false, false), cancellationToken);
        }

        /// <summary>
        /// Reads the lists of the group list query, each with the ids of its groups in their order.
        /// </summary>
        private IEnumerable<SourceGroupList> GetGroupListsInternal(string query, Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // ToArray finishes the list query and closes its connection before the per-list
            // queries run, so two connections are never open together.
            var groupListIds = ReadRows(query, parameters, row => (int)row[0], cancellationToken).ToArray();
            foreach (var groupListId in groupListIds)
            {
                // Three lists cost four queries: one for the ids, then one for each list.
                var groupIds = ReadRows("select GroupId from GrouplistGroups where GrouplistId = :GrouplistId order by Position",
                    new Dictionary<string, object> { { "GrouplistId", groupListId } }, row => (int)row[0], cancellationToken).ToArray();
                yield return new SourceGroupList(groupListId, false, null, groupIds);
            }
        }

        private IEnumerable<T> ReadRows<T>(string query, Dictionary<string, object> parameters, Func<object[], T> map, CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The dictionary is passed as an array of key-value pairs, and null parameters
                // stay null.
                foreach (var item in connection.ReadAll(query, map, parameters?.ToArray()))
                {
                    yield return item;
                }
            }
        }
    }
}
