/*
 * Holds the migration service's small delegate helpers, the context for writing a change log, and
 * the saved state of two async operations: migrating timelines and importing one timeline's change
 * log. DelegateCache supplies one-line projections and filters over source folders, activities,
 * groups, group lists, timelines and change arrays, including serializing an indexed group of
 * changes to bytes. ChangeLogImportContext gathers changes in a concurrent queue and entity keys
 * in a list, then ProcessChangesAsync passes the queue to the service's WriteChangesAsync and
 * updates its counters and progress. The two state structs keep each operation's locals and
 * awaiters across suspensions. The import's result type, a change log with entity keys, matches
 * the ChangeLogResult field and its awaiter in the timeline state.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.StartupServices;
using Finkit.ManicTime.Shared.SystemInformation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class DelegateCache
    {
        /// <summary>
        /// Returns the folder's Id as it is, for use as a key selector.
        /// </summary>
        internal int GetFolderId(SourceFolder folder)
        {
            return folder.Id;
        }

        /// <summary>
        /// The element-then-index order matches the indexed Select overload; for example, index 3
        /// with a 500-change array gives Pair(3, changes).
        /// </summary>
        internal Pair<int, Change[]> PairChangesWithKey(Change[] changes, int index)
        {
            return new Pair<int, Change[]>(index, changes);
        }

        /// <summary>
        /// Keeps the index and changes and adds their bytes: each Change becomes a ChangeDto
        /// through CreateFrom, and the whole array is serialized as one payload.
        /// </summary>
        internal Triple<int, Change[], byte[]> SerializeChangeGroup(Pair<int, Change[]> pair)
        {
            return new Triple<int, Change[], byte[]>(pair.First, pair.Second,
                ChangeSerializer.Serialize(pair.Second.Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray()));
        }

        /// <summary>
        /// Returns First, the group index carried over from PairChangesWithKey, not the length of
        /// the byte array in Third.
        /// </summary>
        internal int GetPayloadSize(Triple<int, Change[], byte[]> triple)
        {
            return triple.First;
        }

        /// <summary>
        /// True only for the Activity entity type; QueueChange uses the same test to decide which
        /// changes skip an entity key.
        /// </summary>
        internal bool IsActivityChange(Change change)
        {
            return change.EntityType == EntityTypes.Activity;
        }

        internal bool HasGroupListId(SourceActivity activity)
        {
            int? groupListId = activity.SourceGroupListId;
            return groupListId.HasValue;
        }

        /// <summary>
        /// Reading Value throws InvalidOperationException when the activity has no group list id, so
        /// call HasGroupListId first.
        /// </summary>
        internal int GetGroupListId(SourceActivity activity)
        {
            int? groupListId = activity.SourceGroupListId;
            return groupListId.Value;
        }

        internal bool HasGroupId(SourceActivity activity)
        {
            int? groupId = activity.SourceGroupId;
            return groupId.HasValue;
        }

        /// <summary>
        /// Reading Value throws InvalidOperationException when the activity has no group id, so call
        /// HasGroupId first.
        /// </summary>
        internal int GetGroupId(SourceActivity activity)
        {
            int? groupId = activity.SourceGroupId;
            return groupId.Value;
        }

        /// <summary>
        /// Returns the list's GroupIds sequence as held, with no filtering.
        /// </summary>
        internal IEnumerable<int> GetGroupIds(SourceGroupList groups)
        {
            return groups.GroupIds;
        }

        internal bool GroupHasFolderId(SourceGroup group)
        {
            int? folderId = group.FolderId;
            return folderId.HasValue;
        }

        /// <summary>
        /// Reading Value throws InvalidOperationException when the group has no folder id, so call
        /// GroupHasFolderId first.
        /// </summary>
        internal int GetGroupFolderId(SourceGroup group)
        {
            int? folderId = group.FolderId;
            return folderId.Value;
        }

        /// <summary>
        /// string.Equals compares ordinally, so only an exact, case-sensitive match of SourceType
        /// gives 0; any other type, including null, gives ConstantProvider.dar(4).
        /// </summary>
        internal int GetTimelineStatus(SourceTimeline timeline)
        {
            return string.Equals(timeline.SourceType, StringTable.dao(35840))
                ? 0
                : ConstantProvider.dar(4);
        }

        /// <summary>
        /// Same pattern keyed on the timeline Key: only the application timeline schema's key
        /// yields 0.
        /// </summary>
        internal int GetTimelineAppStatus(SourceTimeline timeline)
        {
            return string.Equals(timeline.Key, ChangeLogSchemas.Application.Timeline.Key)
                ? 0
                : ConstantProvider.dar(4);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct MigrateTimelinesStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// Records the point where the operation resumes after each suspension.
        /// </summary>
        public int State;

        /// <summary>
        /// Completes with one tuple per migrated timeline: the source timeline, the created
        /// Timeline and its ViewTimeline.
        /// </summary>
        public AsyncTaskMethodBuilder<Tuple<SourceTimeline, Timeline, ViewTimeline>[]> Builder;

        public MigrationStartupService Service;

        public CancellationToken CancelToken;

        private ActivityCounter ActivityCounter;

        private ChangeLogMatcher ChangeLogMatcher;

        public MigrationInfo MigrationInfo;

        private IDisposable Subscription;

        private SystemEnvironment SystemEnvironment;

        private List<Tuple<SourceTimeline, Timeline, ViewTimeline>> ResultList;

        private SourceTimeline[] SourceTimelines;

        private Dictionary<SourceTimeline, int> TimelineIndexMap;

        private int TimelineIndex;

        private int ProcessedCount;

        private Dictionary<int, int> IdMap;

        private ConfiguredTaskAwaitable<DeviceInfo>.ConfiguredTaskAwaiter DeviceInfoAwaiter;

        /// <summary>
        /// Kept in a field so iteration over the source timelines can continue after an await.
        /// </summary>
        private IEnumerator<SourceTimeline> TimelineEnumerator;

        private Timeline CurrentTimeline;

        private Tuple<ChangeLog, EntityKeyItem[]> ChangeLogResult;

        private ViewTimeline CurrentViewTimeline;

        private ConfiguredTaskAwaitable<Timeline>.ConfiguredTaskAwaiter TimelineAwaiter;

        private IDatabaseTransaction Transaction;

        private ConfiguredTaskAwaitable<IDatabaseTransaction>.ConfiguredTaskAwaiter TransactionAwaiter;

        private ConfiguredTaskAwaitable<ViewTimeline>.ConfiguredTaskAwaiter ViewTimelineAwaiter;

        private TaskAwaiter<Tuple<ChangeLog, EntityKeyItem[]>> ChangeLogTaskAwaiter;

        /// <summary>
        /// Holds a disposable lock across awaits, so it has to survive each suspension in this
        /// field.
        /// </summary>
        private IDisposable Lock;

        private ConfiguredTaskAwaitable<ChangeLogIndex>.ConfiguredTaskAwaiter ChangeLogIndexAwaiter;

        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter VoidAwaiter;

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Mutable state for one change-log write: QueueChange fills PendingChanges and EntityKeys, and
    /// ProcessChangesAsync drains the queue through WriteChangesAsync.
    /// </summary>
    internal sealed class ChangeLogImportContext
    {
        /// <summary>
        /// Passed to WriteChangesAsync and then replaced, not added to, by Item1 of its result.
        /// </summary>
        public int ChangeCount;

        public Timeline Timeline;

        public MigrationStartupService Service;

        public IDatabaseTransaction Transaction;

        public CancellationToken CancelToken;

        public ConcurrentQueue<Change> PendingChanges;

        public List<EntityKeyItem> EntityKeys;

        public SqlChangeLog SqlChangeLog;

        /// <summary>
        /// Running total across every ProcessChangesAsync call, built from Item2 of each result.
        /// </summary>
        public int ProcessedCount;

        /// <summary>
        /// Must be set before ProcessChangesAsync; it is called with no null check.
        /// </summary>
        public Action<long> ProgressCallback;

        public Func<Task> FlushAsync;

        /// <summary>
        /// Every change is queued for writing, and every change but an Activity also records an entity
        /// key tied to this context's Timeline; Timeline must be set before the first call.
        /// </summary>
        internal void QueueChange(Change change)
        {
            PendingChanges.Enqueue(change);
            if (change.EntityType != EntityTypes.Activity)
                EntityKeys.Add(CreateEntityKey(change, Timeline.Schema));
        }

        internal async Task ProcessChangesAsync()
        {
            // The scope is disposed even when the write throws, so it always closes.
            using (LogScope.Begin(StringTable.dao(36857), null))
            {
                // ConfigureAwait(false) lets the continuation run without the captured context;
                // the write uses the SqlChangeLog's table and its change log's name.
                var result = await Service.WriteChangesAsync(Transaction, PendingChanges, ChangeCount,
                        SqlChangeLog.Table, SqlChangeLog.ChangeLog.Name,
                        false, CancelToken)
                    .ConfigureAwait(false);
                // For example, ProcessedCount 1000 and Item2 250 give 1250, and the callback then
                // receives 1250, because the total is updated before the callback runs.
                ProcessedCount += result.Item2;
                ChangeCount = result.Item1;
                ProgressCallback(ProcessedCount);
            }
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct ImportChangeLogStateMachine : IAsyncStateMachine
    {
        public int State;

        /// <summary>
        /// Its result type is the same as ChangeLogResult in the timeline state.
        /// </summary>
        public AsyncTaskMethodBuilder<Tuple<ChangeLog, EntityKeyItem[]>> Builder;

        public Timeline Timeline;

        public MigrationStartupService Owner;

        public IDatabaseTransaction Transaction;

        public CancellationToken CancelToken;

        public int BatchSize;

        public int ItemCount;

        public Dictionary<int, int> ActivityIdMap;

        /// <summary>
        /// One context per import; it carries the queue and keys that the import builds.
        /// </summary>
        private ChangeLogImportContext Context;

        public SourceTimeline SourceTimeline;

        private IDisposable Subscription;

        private Dictionary<int, int> FolderIdMap;

        private Dictionary<int, int> GroupIdMap;

        private Dictionary<int, int> GroupListIdMap;

        private Dictionary<int, string> EntityKeysById;

        private Dictionary<string, int> GroupKeyMap;

        private Dictionary<string, int> GroupListKeyMap;

        private Action<Change> ChangeCallback;

        private RandomSequence MinSequence;

        private RandomSequence MaxSequence;

        private int MaxEntityId;

        private IDisposable Lock;

        private ConfiguredTaskAwaitable<SqlChangeLog>.ConfiguredTaskAwaiter SqlChangeLogAwaiter;

        /// <summary>
        /// Walks activities in arrays rather than singly, and is kept as a field so the batch loop
        /// can continue after an await.
        /// </summary>
        private IEnumerator<SourceActivity[]> ActivityEnumerator;

        private IDisposable Scope;

        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter ConfiguredAwaiter;

        private ConfiguredTaskAwaitable<Tuple<int, int>>.ConfiguredTaskAwaiter TupleAwaiter;
    }
}
