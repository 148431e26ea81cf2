/*
 * Copies one timeline's change history into the target change log inside the given transaction,
 * drawing on three sources in turn: the recent change log, the older change log and then the
 * activities, which are read in batches. Every produced change is queued on a shared import
 * context. Id and key maps for folders, groups, group lists and entity keys are passed through
 * each conversion step, so later steps can reuse values assigned earlier. Processing of each
 * activity batch runs in the background while the next batch is read, with at most one such task
 * running at a time. A final write flushes the remaining changes, after which the change log is
 * stamped with the sequence range and highest entity id seen, and a counter is set to the change
 * count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns null when the timeline has no activities; otherwise it returns the updated change
    /// log together with the entity keys the context collected. activityIdMap is only passed on to
    /// the activity conversion step.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogAsync(
        Timeline timeline, IDatabaseTransaction transaction, SourceTimeline sourceTimeline,
        Dictionary<int, int> activityIdMap, int activityCount, int totalActivityCount,
        CancellationToken cancellationToken)
    {
        // The context carries the queue, the counters and the progress callback that are shared
        // between this method and context.ProcessChangesAsync.
        var context = new ChangeLogImportContext();
        context.Timeline = timeline;
        context.Service = this;
        context.Transaction = transaction;
        context.CancelToken = cancellationToken;

        using (Log("Migration of change log"))
        {
            LogInfo("", timeline.Key.TimelineType.TypeName);

            // This check comes before the target change log is loaded, so an empty timeline leaves
            // the database untouched.
            if (activityCount == 0)
            {
                return null;
            }

            // Progress for this timeline is scaled to its share of the data copy, e.g. 250 of 1000
            // activities reports up to a quarter of completionPercent.
            context.ProgressCallback = progressReport.GetReporter(activityCount,
                completionPercent * activityCount / totalActivityCount);

            // The context keeps this change log's table and name for the writes that follow, and
            // it is replaced after the sequence range is stamped.
            SqlChangeLog sqlChangeLog =
                await targetCoreDatabase.GetChangeLogAsync(transaction, timeline.Id, cancellationToken).ConfigureAwait(false);

            context.SqlChangeLog = sqlChangeLog;
            Dictionary<int, int> folderIdMap = new Dictionary<int, int>();
            Dictionary<int, int> groupIdMap = new Dictionary<int, int>();
            Dictionary<int, int> groupListIdMap = new Dictionary<int, int>();
            Dictionary<int, string> entityKeysById = new Dictionary<int, string>();
            context.PendingChanges = new ConcurrentQueue<Change>();
            // Group keys match without regard to case, so "Work" and "work" resolve to the same
            // id, while group list keys match exactly.
            Dictionary<string, int> groupKeyMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, int> groupListKeyMap = new Dictionary<string, int>();
            context.ChangeCount = 0;
            context.ProcessedCount = 0;
            context.EntityKeys = new List<EntityKeyItem>();
            // Every queued item goes through this one delegate, so all three sources feed the same
            // pending queue.
            Action<Change> addChange = context.QueueChange;

            var changeLogItems = MigrateRecentChangeLog(sourceTimeline.ChangeLog, timeline.Key,
                folderIdMap, groupIdMap, entityKeysById, groupKeyMap, cancellationToken);
            // Sequences are taken in queue order, so the first item gives the lower end of the
            // sequence range and the last item the upper end.
            RandomSequence minSequence = changeLogItems.FirstOrDefault()?.RandomSequence;
            RandomSequence maxSequence = changeLogItems.LastOrDefault()?.RandomSequence;
            // With an empty recent log the entity id starts at 0 for the old-log step.
            int maxEntityId = changeLogItems.Any()
                ? changeLogItems.Max(x => x.EntityId)
                : 0;

            changeLogItems.Each(addChange);

            // Older records are read after the recent ones, starting past the recent maximum sequence
            // and entity id.
            changeLogItems = MigrateOldChangeLog(sourceTimeline.ChangeLog, sourceTimeline.Id,
                folderIdMap, maxSequence, maxEntityId, cancellationToken);
            // Keep the earliest sequence already found; only fill it in if the recent log was empty.
            minSequence = minSequence ?? changeLogItems.FirstOrDefault()?.RandomSequence;
            // An empty old log keeps the maximum sequence found in the recent log.
            maxSequence = changeLogItems.LastOrDefault()?.RandomSequence ?? maxSequence;
            maxEntityId = changeLogItems.Any()
                ? changeLogItems.Max(x => x.EntityId)
                : maxEntityId;

            changeLogItems.Each(addChange);

            // This logging scope covers only the time spent reading a batch. It is closed as soon
            // as the batch arrives and opened again once the next write has started.
            IDisposable readingScope = Log("Migrating activities");
            Task pendingWrite = null;
            try
            {
                using (var sourceActivitiesEnum = sourceDatabaseReader
                    .GetActivities(sourceTimeline.Id, cancellationToken).Batch().GetEnumerator())
                {
                    while (sourceActivitiesEnum.MoveNext())
                    {
                        SourceActivity[] sourceActivities = sourceActivitiesEnum.Current;
                        readingScope.Dispose();
                        // Clearing the variable stops the finally block from disposing the same
                        // scope twice if an exception occurs before a new scope is opened.
                        readingScope = null;

                        using (Log($"Migrating batch"))
                        {
                            var activityChangeLogItems = MigrateActivitiesToChangeLog(sourceTimeline.ChangeLog,
                                timeline.Key, sourceActivities, folderIdMap, groupIdMap,
                                groupListIdMap, entityKeysById, groupKeyMap,
                                groupListKeyMap, activityIdMap, maxSequence, maxEntityId,
                                cancellationToken);

                            // The running maximum sequence and entity id are passed into each
                            // batch and then replaced with the values from that batch's last item
                            // and highest entity id.
                            minSequence = minSequence ?? activityChangeLogItems.First().RandomSequence;
                            maxSequence = activityChangeLogItems.Last().RandomSequence;
                            maxEntityId = activityChangeLogItems.Max(x =>
                                x.EntityId);

                            activityChangeLogItems.Each(addChange);
                        }

                        using (Log(""))
                        {
                            // Waiting for the previous task here means only one
                            // ProcessChangesAsync runs at a time. The queue is concurrent because
                            // this batch was added while that task could still be running.
                            if (pendingWrite != null)
                            {
                                await pendingWrite.ConfigureAwait(false);
                            }
                        }

                        // The task is started on the thread pool, so reading the next batch
                        // overlaps with it.
                        pendingWrite = Task.Run(context.ProcessChangesAsync, cancellationToken);
                        readingScope = Log("Migrating activities");
                    }
                }
            }
            finally
            {
                readingScope?.Dispose();
            }

            // The last background task must finish before the final write, so the two never run at
            // the same time.
            using (Log(""))
            {
                if (pendingWrite != null)
                {
                    await pendingWrite.ConfigureAwait(false);
                }
            }

            using (Log(""))
            {
                Tuple<int, int> written = await WriteChangesAsync(transaction, context.PendingChanges,
                        context.ChangeCount, context.SqlChangeLog.Table, context.SqlChangeLog.ChangeLog.Name, true,
                        cancellationToken)
                    .ConfigureAwait(false);
                // Only the first item of the result is kept, and it becomes the change count used
                // for the counter update.
                context.ChangeCount = written.Item1;
            }

            // The full count is reported so this timeline's share of progress ends complete.
            context.ProgressCallback(activityCount);

            // A null minimum sequence means no items were produced, so the sequence range is left
            // unstamped.
            if (minSequence != null)
            {
                // The stamped change log keeps its table and records the range from minSequence to
                // maxSequence, plus maxEntityId as the last source activity id.
                SqlChangeLog stampedChangeLog = new SqlChangeLog(
                    context.SqlChangeLog.ChangeLog.WithSequenceRange(minSequence, maxSequence, null)
                        .WithLastSourceActivityId(maxEntityId),
                    context.SqlChangeLog.Table);

                sqlChangeLog = await targetCoreDatabase
                    .UpdateChangeLogAsync(transaction, stampedChangeLog, cancellationToken)
                    .ConfigureAwait(false);
                // Updating the context keeps the counter name and the returned change log in line
                // with the stamped version.
                context.SqlChangeLog = sqlChangeLog;
            }

            // The counter is skipped when nothing was written.
            if (context.ChangeCount > 0)
            {
                await targetCoreDatabase.UpdateCounterAsync(transaction,
                        "" + context.SqlChangeLog.ChangeLog.Name + "", context.ChangeCount, cancellationToken)
                    .ConfigureAwait(false);
            }

            return Tuple.Create(context.SqlChangeLog.ChangeLog, context.EntityKeys.ToArray());
        }
    }
}
