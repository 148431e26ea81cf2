/*
 * Helpers for the migration startup service: small predicate and selector objects plus a timeline
 * ordering routine. ActivityCounter asks the owning service's source database reader for a
 * timeline's activity count. ChangeLogMatcher picks out the change log schemas that belong to one
 * source timeline. DelegateCache holds one shared instance whose methods have the same signatures
 * as its static Func fields. OrderTimelines sorts timelines by two status keys, and StopAsync
 * finishes at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Counts the activities a source timeline has in the source database; Owner and Token must
    /// both be set before CountActivities is called.
    /// </summary>
    class ActivityCounter
    {
        public MigrationStartupService Owner;

        /// <summary>
        /// Passed unchanged to the reader's CountActivities call together with the timeline Id.
        /// </summary>
        public CancellationToken Token;

        public ActivityCounter()
        {
        }

        internal int CountActivities(SourceTimeline timeline)
        {
            // Owner is dereferenced here, so calling this with Owner unset throws
            // NullReferenceException before the reader is reached.
            return Owner.sourceDatabaseReader.CountActivities(timeline.Id, Token);
        }
    }

    /// <summary>
    /// Predicate object: set Timeline first, then pass Matches to a filter over change log schemas.
    /// </summary>
    class ChangeLogMatcher
    {
        public SourceTimeline Timeline;

        public ChangeLogMatcher()
        {
        }

        internal bool Matches(ChangeLogSchema schema)
        {
            // The static string.Equals compares ordinally and is case-sensitive; two null keys
            // count as equal, while a null on one side only does not match. A null Timeline
            // throws.
            return string.Equals(schema.Timeline.Key, Timeline.Key);
        }
    }

    [Serializable]
    partial class DelegateCache
    {
        /// <summary>
        /// One shared instance, so each method below can be bound as a delegate without creating
        /// new objects.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        public static Func<SourceTimeline, SourceTimeline> IdentitySelector;

        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> TimelineViewSelector;

        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> TimelineViewKeySelector;

        public static Func<Change, int> ChangeSortKey;

        public static Func<Change, int> ChangeSortKeyAlt;

        public static Func<Change, int> ChangeSortKeyLast;

        public static Func<SettingsServerDto, bool> MissingServerSettings;

        public static Func<SourceFolder, int> FolderSortKey;

        public static Func<SourceGroup, int> GroupSortKey;

        public static Func<SourceGroup, bool> GroupHasValue;

        public static Func<SourceGroup, int> GroupSortKeyAlt;

        public static Func<SourceFolder, int> FolderSortKeyAlt;

        public static Func<SourceFolder, int> FolderSortKeyLast;

        public static Func<SourceFolder, int> FolderSortKeyExtra;

        public static Func<Change[], int, Pair<int, Change[]>> ChangeBatchSelector;

        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChangeBatchGrouper;

        public static Func<Triple<int, Change[], byte[]>, int> ChangeBatchKeySelector;

        public static Func<Change, bool> ChangeFilter;

        public static Func<SourceActivity, bool> ActivityFilter;

        public static Func<SourceActivity, int> ActivitySortKey;

        public static Func<SourceActivity, bool> ActivityFilterAlt;

        public static Func<SourceActivity, int> ActivitySortKeyAlt;

        public static Func<SourceGroupList, IEnumerable<int>> GroupListSelector;

        public static Func<SourceGroup, bool> GroupFilter;

        public static Func<SourceGroup, int> GroupSortKeyLast;

        public static Func<SourceTimeline, int> TimelineSortKey;

        public static Func<SourceTimeline, int> TimelineThenSortKey;

        public DelegateCache()
        {
        }

        internal SourceTimeline SelectTimeline(SourceTimeline timeline) => timeline;

        /// <summary>
        /// Takes Item3, the view, from a (source, timeline, view) tuple; ViewSortKey below orders
        /// those tuples by the view's TimelineId.
        /// </summary>
        internal ViewTimeline SelectView(Tuple<SourceTimeline, Timeline, ViewTimeline> item) => item.Item3;

        internal int ViewSortKey(Tuple<SourceTimeline, Timeline, ViewTimeline> item) => item.Item3.TimelineId;

        /// <summary>
        /// ChangeKey, ChangeKeyAlt and ChangeKeyLast all return the same Id, so any of them gives
        /// the same ordering.
        /// </summary>
        internal int ChangeKey(Change change) => change.Id;

        internal int ChangeKeyAlt(Change change) => change.Id;

        internal int ChangeKeyLast(Change change) => change.Id;

        /// <summary>
        /// True only when the entry's Settings is null; an entry whose Settings object exists but
        /// is empty still returns false.
        /// </summary>
        internal bool IsMissingServerSettings(SettingsServerDto server) => server.Settings == null;

        /// <summary>
        /// FolderKey, FolderKeyAlt and FolderKeyLast all key a folder by its Id.
        /// </summary>
        internal int FolderKey(SourceFolder folder) => folder.Id;

        internal int GroupKey(SourceGroup group) => group.Id;

        internal bool HasFolderId(SourceGroup group)
        {
            int? folderId = group.FolderId;
            // Guard for FolderIdValue: reading Value on an empty nullable throws
            // InvalidOperationException, so filter with this first.
            return folderId.HasValue;
        }

        internal int FolderIdValue(SourceGroup group)
        {
            int? folderId = group.FolderId;
            // Throws when FolderId has no value; call only on groups that passed HasFolderId.
            return folderId.Value;
        }

        internal int FolderKeyAlt(SourceFolder folder) => folder.Id;

        internal int FolderKeyLast(SourceFolder folder) => folder.Id;
    }

    /// <summary>
    /// Sorts first by GetTimelineStatus and breaks ties with GetTimelineAppStatus. LINQ ordering is
    /// stable, so timelines equal on both keys keep their input order. Nothing is sorted until the
    /// result is enumerated, and each enumeration sorts again.
    /// </summary>
    static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> timelines)
    {
        IEnumerable<SourceTimeline> source = timelines;
        return (from timeline in source
                        orderby DelegateCache.Instance.GetTimelineStatus(timeline)
                        select timeline).ThenBy<SourceTimeline, int>(DelegateCache.Instance.GetTimelineAppStatus);
    }

    /// <summary>
    /// Returns an already completed task, because stopping needs no work; the bool result only
    /// satisfies Task.FromResult.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<bool>(true);
    }
}
