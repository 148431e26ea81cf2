/*
 * Turns a batch of source activities into change-log changes for one timeline, emitting group-list
 * entities ahead of the activities that reference them, with groups handled through
 * TryMigrateGroup. BuildChanges first bulk-loads the group lists, groups and folders that are not
 * yet in the id maps and logs any ids the reader did not return, then walks the activities in
 * order. The id and key maps are updated in place, so entities created for one activity or batch
 * are reused by later ones. randomSequence and entityId are passed by ref and advanced once per
 * emitted change, so every helper continues one shared sequence.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using Newtonsoft.Json;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal partial class MigrationStartupService : IStartupService
{
    private Change[] BuildChanges(
        string timelineId,
        ChangeLogSchema timelineSchema,
        SourceActivity[] sourceActivities,
        Dictionary<int, int> folderIdMap,
        Dictionary<int, int> groupIdMap,
        Dictionary<int, int> groupListIdMap,
        Dictionary<int, string> entityKeysById,
        Dictionary<string, int> groupKeyMap,
        Dictionary<string, int> groupListKeyMap,
        Dictionary<int, int> activityIdMap,
        RandomSequence randomSequence,
        int entityId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Group lists already in groupListIdMap were migrated earlier, so only unmapped ids are
        // fetched from the source.
        var groupListIds = sourceActivities
            .Where(x => x.SourceGroupListId.HasValue)
            .Select(x => x.SourceGroupListId.Value)
            .Distinct()
            .Where(x => !groupListIdMap.ContainsKey(x))
            .ToArray();

        var groupListsById = new Dictionary<int, SourceGroupList>();
        if (groupListIds.Any())
        {
            // Fills the lookup keyed by id; if the reader returned an id twice, the later item
            // wins.
            EnumerableExtensions.Each(sourceDatabaseReader.GetGroupLists(groupListIds, cancellationToken), x => groupListsById[x.Id] = x);

            var notProcessedIds = groupListIds.Where(x => !groupListsById.ContainsKey(x)).ToArray();
            if (notProcessedIds.Any())
            {
                Logger.Error("Group lists not found: " + string.Join(",", notProcessedIds));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Groups referenced directly by activities are combined with the members of the freshly
        // loaded group lists, so TryMigrateEntity finds its member groups already loaded.
        var groupIds = sourceActivities
            .Where(x => x.SourceGroupId.HasValue)
            .Select(x => x.SourceGroupId.Value)
            .Concat(groupListsById.Values.SelectMany(x => x.GroupIds))
            .Distinct()
            .Where(x => !groupIdMap.ContainsKey(x))
            .ToArray();

        var groupsById = new Dictionary<int, SourceGroup>();
        if (groupIds.Any())
        {
            EnumerableExtensions.Each(sourceDatabaseReader.GetGroups(groupIds, cancellationToken), x => groupsById[x.Id] = x);

            var notProcessedIds = groupIds.Where(x => !groupsById.ContainsKey(x)).ToArray();
            if (notProcessedIds.Any())
            {
                Logger.Error("Groups not found: " + string.Join(",", notProcessedIds));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Folders are gathered only from newly loaded groups; groups that are already mapped cause
        // no folder lookups.
        var folderIds = groupsById.Values
            .Where(x => x.FolderId.HasValue)
            .Select(x => x.FolderId.Value)
            .Distinct()
            .Where(x => !folderIdMap.ContainsKey(x))
            .ToArray();

        var foldersById = new Dictionary<int, SourceFolder>();
        if (folderIds.Any())
        {
            EnumerableExtensions.Each(sourceDatabaseReader.GetFolders(folderIds, cancellationToken), x => foldersById[x.Id] = x);

            var notProcessedIds = folderIds.Where(x => !foldersById.ContainsKey(x)).ToArray();
            if (notProcessedIds.Any())
            {
                Logger.Error("Folders not found: " + string.Join(",", notProcessedIds));
            }
        }

        var changes = new List<Change>();

        for (var i = 0; i < sourceActivities.Length; i += 1)
        {
            var sourceActivity = sourceActivities[i];

            if (sourceActivity.SourceGroupId.HasValue)
            {
                // If the activity's group cannot be resolved, the whole activity is skipped and no
                // activity change is emitted.
                if (!TryMigrateGroup(timelineId, timelineSchema, sourceActivity.SourceGroupId.Value, folderIdMap, groupIdMap, entityKeysById, groupsById, foldersById, changes, groupKeyMap, ref randomSequence, ref entityId))
                    continue;
            }

            if (sourceActivity.SourceGroupListId.HasValue)
            {
                if (!TryMigrateEntity(timelineId, timelineSchema, sourceActivity.SourceGroupListId.Value, folderIdMap, groupIdMap, groupListIdMap, entityKeysById, groupListsById, groupsById, foldersById, changes, groupKeyMap, groupListKeyMap, ref randomSequence, ref entityId))
                    continue;
            }

            // A null result also skips the activity, before any sequence value or entity id is
            // consumed.
            var activityValues = CreateActivityValues(timelineId, sourceActivity, entityKeysById, groupIdMap, groupListIdMap, activityIdMap);
            if (activityValues == null)
                continue;

            // Advancing only here keeps skipped activities from using ids: with entityId 10 on
            // entry, this activity's change gets 11.
            randomSequence = RandomSequences.Next(randomSequence);
            entityId = entityId + 1;

            var change = CreateChange(randomSequence, EntityTypes.Activity, entityId, activityValues);
            changes.Add(change);

            // Source activity ids are mapped to new entity ids only for the Application schema.
            if (timelineSchema.Name == ChangeLogSchemas.Application.Name)
            {
                activityIdMap[sourceActivity.Id] = change.EntityId;
            }
        }

        return changes.ToArray();
    }

    private bool TryMigrateEntity(
        string timelineId,
        ChangeLogSchema timelineSchema,
        int groupListId,
        Dictionary<int, int> folderIdMap,
        Dictionary<int, int> groupIdMap,
        Dictionary<int, int> groupListIdMap,
        Dictionary<int, string> entityKeysById,
        Dictionary<int, SourceGroupList> groupListsById,
        Dictionary<int, SourceGroup> groupsById,
        Dictionary<int, SourceFolder> foldersById,
        List<Change> changes,
        Dictionary<string, int> groupKeyMap,
        Dictionary<string, int> groupListKeyMap,
        ref RandomSequence randomSequence,
        ref int entityId)
    {
        // A group list missing from the lookup counts as success only if it is already mapped,
        // either from an earlier batch or because an earlier activity handled it and removed it
        // below.
        SourceGroupList groupList;
        if (!groupListsById.TryGetValue(groupListId, out groupList))
            return groupListIdMap.ContainsKey(groupListId);

        foreach (var groupId in groupList.GroupIds)
        {
            // If any member group fails, the list is abandoned and the activity skipped, although
            // changes added for earlier members stay in the list.
            if (!TryMigrateGroup(timelineId, timelineSchema, groupId, folderIdMap, groupIdMap, entityKeysById, groupsById, foldersById, changes, groupKeyMap, ref randomSequence, ref entityId))
                return false;
        }

        var groupListValues = CreateGroupListValues(groupList, groupIdMap);
        // The key is the key-field int array joined with commas, so mapped member ids [3, 7] give
        // "3,7".
        var groupListKey = string.Join(",", groupListValues.GetValue<int[]>(timelineSchema.Entities[EntityTypes.GroupList].KeyField));

        // A list whose members match an existing list reuses that entity, and no new change is
        // emitted.
        if (groupListKeyMap.ContainsKey(groupListKey))
        {
            var existingEntityId = groupListKeyMap[groupListKey];
            // Removing the list from the lookup sends later activities that use it down the
            // mapped-id check at the top.
            groupListsById.Remove(groupList.Id);
            groupListIdMap[groupList.Id] = existingEntityId;
            return true;
        }

        randomSequence = RandomSequences.Next(randomSequence);
        entityId = entityId + 1;

        var change = CreateChange(randomSequence, EntityTypes.GroupList, entityId, groupListValues);
        changes.Add(change);
        // Recording the key lets later lists with identical members resolve to this entity.
        groupListKeyMap[groupListKey] = change.EntityId;
        groupListsById.Remove(groupList.Id);
        groupListIdMap[groupList.Id] = change.EntityId;

        return true;
    }

    /// <summary>
    /// Uses the same pattern as group lists: a folder already removed from the lookup succeeds only
    /// if it has a mapped id, and otherwise one Folder change is emitted and mapped.
    /// </summary>
    private static bool TryMigrateFolder(
        string timelineId,
        int folderId,
        Dictionary<int, int> folderIdMap,
        Dictionary<int, SourceFolder> foldersById,
        List<Change> changes,
        ref RandomSequence randomSequence,
        ref int entityId)
    {
        SourceFolder folder;
        if (!foldersById.TryGetValue(folderId, out folder))
            return folderIdMap.ContainsKey(folderId);

        randomSequence = RandomSequences.Next(randomSequence);
        entityId = entityId + 1;

        var change = CreateChange(randomSequence, EntityTypes.Folder, entityId, CreateFolderValues(timelineId, folder));
        changes.Add(change);
        foldersById.Remove(folder.Id);
        folderIdMap[folder.Id] = change.EntityId;

        return true;
    }

    public static EntityKeyItem CreateEntityKey(Change change, ChangeLogSchema timelineSchema)
    {
        // The key field comes from the schema entry for the change's entity type.
        var keyField = timelineSchema.Entities[change.EntityType].KeyField;
        if (keyField != null)
        {
            return new EntityKeyItem(change.EntityType, SerializeValue(change.Values.GetValue<object>(keyField)), change.RandomSequence.Value, change.EntityId);
        }

        // Returns null when the entity type defines no key field.
        return null;
    }

    private static string SerializeValue(object value)
    {
        // Values are serialized as JSON, so an int array key becomes "[3,7]", unlike the
        // comma-joined key used for group-list deduplication.
        return JsonConvert.SerializeObject(value);
    }
}
