using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// How many changes one content row of a change log holds.
    /// </summary>
    private const int changeBatchSize = 500;

    /// <summary>
    /// The timelines MigrateTimelines created, in migration order; ImportChangeLog fills their change logs.
    /// </summary>
    private Tuple<SourceTimeline, Timeline, ViewTimeline>[] migratedTimelines = new Tuple<SourceTimeline, Timeline, ViewTimeline>[0];

    /// <summary>
    /// The target database: the file of the connection string that the configuration step saved.
    /// </summary>
    private ISqlDatabase TargetDatabase => databaseProvider.GetDatabase(globalAppSettings.GetCurrentSettings().Value(x => x.DatabaseConnectionString));

    private async Task MigrateChangesInternal(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateTimelines(migrationInfo, cancellationToken).ConfigureAwait(false);
        await ImportChangeLog(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a target timeline and its view for every source timeline that its plugin helper
    /// accepts, application timeline first, in one transaction.
    /// </summary>
    private async Task<Tuple<SourceTimeline, Timeline, ViewTimeline>[]> MigrateTimelines(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (Log("Migrate timelines"))
        {
            var deviceInfo = await deviceInfoReader.ReadAsync(cancellationToken).ConfigureAwait(false);
            var sourceTimelines = OrderTimelines(sourceDatabaseReader.ReadTimelines(cancellationToken)).ToArray();
            sourceTimelines.Each(x => migrationInfo.TimelineNames[x.Id] = x.Name);

            var result = new List<Tuple<SourceTimeline, Timeline, ViewTimeline>>();
            using (var transaction = await TargetDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, deviceInfo.EnvironmentId, cancellationToken).ConfigureAwait(false);
                foreach (var sourceTimeline in sourceTimelines)
                {
                    var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, sourceTimeline.Key, migrationInfo, cancellationToken).ConfigureAwait(false);
                    if (viewTimeline == null)
                    {
                        LogInfo("Timeline not migrated:", sourceTimeline.Name);
                        continue;
                    }

                    // A timeline that no schema serves (a plugin's) gets a schema of its own.
                    var changeLogMatcher = new ChangeLogMatcher { Timeline = sourceTimeline };
                    var schema = ChangeLogSchemas.All.FirstOrDefault(changeLogMatcher.Matches)
                        ?? new ChangeLogSchema(sourceTimeline.SchemaName, sourceTimeline.ChangeLog, sourceTimeline.Key);
                    var timeline = await timelineService.CreateTimelineAsync(transaction, schema, deviceInfo.EnvironmentId, cancellationToken).ConfigureAwait(false);

                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.Id] = viewTimeline;
                    result.Add(Tuple.Create(sourceTimeline, timeline, viewTimeline));
                }
                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            migratedTimelines = result.ToArray();
            return migratedTimelines;
        }
    }

    /// <summary>
    /// Fills the change log of every migrated timeline and its entity-key index, one transaction
    /// per timeline. The ids of the activities already migrated are handed on, so that a later
    /// timeline's text data can point at them.
    /// </summary>
    private async Task ImportChangeLog(CancellationToken cancellationToken)
    {
        using (Log("Import change logs"))
        {
            var activityCounter = new ActivityCounter { Owner = this, Token = cancellationToken };
            var activityCounts = migratedTimelines.Select(x => activityCounter.CountActivities(x.Item1)).ToArray();
            var activityIdMap = new Dictionary<int, int>();

            for (var i = 0; i < migratedTimelines.Length; i++)
            {
                using (var transaction = await TargetDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var changeLog = await MigrateChangeLogAsync(migratedTimelines[i].Item2, transaction, migratedTimelines[i].Item1,
                        activityIdMap, activityCounts[i], activityCounts.Sum(), cancellationToken).ConfigureAwait(false);
                    if (changeLog != null)
                    {
                        await changeLogEntityKeyIndexDatabase.AddAsync(transaction, changeLog.Item1, changeLog.Item2, cancellationToken).ConfigureAwait(false);
                    }
                    await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    private static IDisposable Log(string name)
    {
        return LogScope.Begin(name, null);
    }

    private static void LogInfo(string message, object data)
    {
        Logger.Log(message + " " + data);
    }

    /// <summary>
    /// The fixed entities of a documents or computer-usage change log: its document folders or its
    /// computer-usage groups.
    /// </summary>
    private Change[] MigrateRecentChangeLog(string changeLog, TimelineKey timelineKey, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap,
        Dictionary<int, string> entityKeysById, Dictionary<string, int> groupKeyMap, CancellationToken cancellationToken)
    {
        return ReadChangeLogs(changeLog, GetSchema(changeLog, timelineKey), folderIdMap, groupIdMap, entityKeysById, groupKeyMap, cancellationToken);
    }

    /// <summary>
    /// The folders of the source timeline, numbered on from the changes already made.
    /// </summary>
    private Change[] MigrateOldChangeLog(string changeLog, int sourceTimelineId, Dictionary<int, int> folderIdMap, RandomSequence lastSequence, int lastEntityId,
        CancellationToken cancellationToken)
    {
        return ReadFolderChanges(changeLog, sourceTimelineId, folderIdMap, lastSequence, lastEntityId, cancellationToken);
    }

    private Change[] MigrateActivitiesToChangeLog(string changeLog, TimelineKey timelineKey, SourceActivity[] sourceActivities, Dictionary<int, int> folderIdMap,
        Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, string> entityKeysById, Dictionary<string, int> groupKeyMap,
        Dictionary<string, int> groupListKeyMap, Dictionary<int, int> activityIdMap, RandomSequence lastSequence, int lastEntityId, CancellationToken cancellationToken)
    {
        return BuildChanges(changeLog, GetSchema(changeLog, timelineKey), sourceActivities, folderIdMap, groupIdMap, groupListIdMap, entityKeysById,
            groupKeyMap, groupListKeyMap, activityIdMap, lastSequence, lastEntityId, cancellationToken);
    }

    private static ChangeLogSchema GetSchema(string changeLog, TimelineKey timelineKey)
    {
        return ChangeLogSchemas.All.FirstOrDefault(x => x.ChangeLogName == changeLog)
            ?? new ChangeLogSchema(changeLog, changeLog, timelineKey.TimelineType.Key);
    }

    private Task<Tuple<int, int>> WriteChangesAsync(IDatabaseTransaction transaction, ConcurrentQueue<Change> changes, int changeCount, string table,
        string changeLogName, bool isQueueFilled, CancellationToken cancellationToken)
    {
        return WriteChangeBatchesAsync(changes, changeCount, changeBatchSize, isQueueFilled, transaction, table, cancellationToken);
    }

    private static bool TryMigrateGroup(
        string timelineId,
        ChangeLogSchema timelineSchema,
        int groupId,
        Dictionary<int, int> folderIdMap,
        Dictionary<int, int> groupIdMap,
        Dictionary<int, string> entityKeysById,
        Dictionary<int, SourceGroup> groupsById,
        Dictionary<int, SourceFolder> foldersById,
        List<Change> changes,
        Dictionary<string, int> groupKeyMap,
        ref RandomSequence randomSequence,
        ref int entityId)
    {
        SourceGroup group;
        // As for folders: a group absent from groupsById succeeds only if an earlier call already
        // mapped it.
        if (!groupsById.TryGetValue(groupId, out group))
            return groupIdMap.ContainsKey(groupId);

        // A group whose folder cannot be migrated is migrated without it.
        if (group.FolderId.HasValue && !TryMigrateFolder(timelineId, group.FolderId.Value, folderIdMap, foldersById, changes, ref randomSequence, ref entityId))
            group = group.WithoutFolder();

        groupsById.Remove(group.Id);

        // Two source groups with the same key map to one target entity.
        if (groupKeyMap.TryGetValue(group.Key, out var existingEntityId))
        {
            groupIdMap[group.Id] = existingEntityId;
            return true;
        }

        randomSequence = RandomSequences.Next(randomSequence);
        entityId = entityId + 1;

        var change = CreateChange(randomSequence, EntityTypes.Group, entityId, new EntityValues
        {
            { "Key", group.Key },
            { "Name", group.DisplayName },
            { "Color", group.Color },
            { "FolderId", group.FolderId.HasValue ? folderIdMap[group.FolderId.Value] : (int?)null },
        });
        changes.Add(change);
        groupKeyMap[group.Key] = change.EntityId;
        groupIdMap[group.Id] = change.EntityId;

        return true;
    }

    private static EntityValues CreateFolderValues(string timelineId, SourceFolder folder)
    {
        return new EntityValues
        {
            { "Key", folder.Key },
            { "Name", folder.DisplayName },
            { "Color", folder.Color },
        };
    }

    /// <summary>
    /// The group list's groups are given by their target ids, in the list's order.
    /// </summary>
    private static EntityValues CreateGroupListValues(SourceGroupList groupList, Dictionary<int, int> groupIdMap)
    {
        return new EntityValues
        {
            { "GroupIds", groupList.GroupIds.Select(x => groupIdMap[x]).ToArray() },
            { "Color", groupList.Color },
            { "DeleteWhenNotUsed", groupList.DeleteWhenNotUsed },
        };
    }

    /// <summary>
    /// The activity with its group and group list given by their target ids, and the values of its
    /// text data; null when its group or group list has no target id.
    /// </summary>
    private static EntityValues CreateActivityValues(string timelineId, SourceActivity sourceActivity, Dictionary<int, string> entityKeysById,
        Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, int> activityIdMap)
    {
        int groupId = 0, groupListId = 0;
        if ((sourceActivity.SourceGroupId.HasValue && !groupIdMap.TryGetValue(sourceActivity.SourceGroupId.Value, out groupId))
            || (sourceActivity.SourceGroupListId.HasValue && !groupListIdMap.TryGetValue(sourceActivity.SourceGroupListId.Value, out groupListId)))
            return null;

        var values = new EntityValues
        {
            { "Name", sourceActivity.DisplayName },
            { "StartTime", sourceActivity.StartTime },
            { "EndTime", sourceActivity.EndTime },
            { "GroupId", sourceActivity.SourceGroupId.HasValue ? groupId : (int?)null },
            { "GroupListId", sourceActivity.SourceGroupListId.HasValue ? groupListId : (int?)null },
        };
        foreach (var value in SourceEntityTextDataHelper.GetMappedValuesFromTextData(sourceActivity.TextData, activityIdMap))
            values[value.Key] = value.Value;
        return values;
    }

    /// <summary>
    /// A folder, group or group list change carries its values as the item it defines; an activity
    /// change has none.
    /// </summary>
    private static Change CreateChange(RandomSequence randomSequence, string entityType, int entityId, EntityValues values)
    {
        return new Change(randomSequence, entityType, entityId, values, entityType == EntityTypes.Activity ? null : values);
    }
}

internal partial class MigrationStartupService
{
    // The state machines of the timeline migration are not run; the plain async methods above do the work.
    private partial struct MigrateTimelinesStateMachine
    {
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
        }
    }

    private partial struct ImportChangeLogStateMachine
    {
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
        }

        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }
    }
}
