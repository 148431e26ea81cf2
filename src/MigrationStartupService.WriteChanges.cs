/*
 * Extends MigrationStartupService with one batching step. It takes Change objects from a shared
 * concurrent queue, writes each batch to the target change log under the next content id inside
 * the caller's transaction, and moves the log's last-change marker after each write. Because the
 * last content id is returned, a later call can continue the numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
  /// <summary>
  /// Drains the queue into batches, serializes them in parallel and writes them in queue order.
  /// Returns the last content id and how many activity changes, which carry no item, were written.
  /// </summary>
  public async Task<System.Tuple<int, int>> WriteChangeBatchesAsync(ConcurrentQueue<Change> timelineChangesQueue, int lastContentId, int batchSize, bool isTimelineQueueFilled,
    IDatabaseTransaction transaction, string changeLogKey, CancellationToken ct)
  {
    int activityChangeCount = 0;

    var changesForTargetDatabase = new List<Change[]>();
    // Until the queue is marked filled, only whole batches are taken and a smaller remainder waits
    // for a later call. With batchSize 100 and 250 queued, that gives two batches and leaves 50.
    // Once the queue is filled, the same 250 give two batches of 100 and then 50 batches of one
    // change each.
    while (timelineChangesQueue.Count >= (isTimelineQueueFilled ? 1 : batchSize))
    {
      changesForTargetDatabase.Add(timelineChangesQueue.DequeueRange(timelineChangesQueue.Count >= batchSize ? batchSize : 1).ToArray());
    }

    // The index is captured before AsParallel so that OrderBy can restore queue order after
    // parallel serialization, which may finish in any order.
    var serializedBatches = changesForTargetDatabase.Select((s, index) => new
    {
      index,
      newRange = s
    }).AsParallel().Select(s => new
    {
      s.index,
      s.newRange,
      byteList = ChangeSerializer.Serialize(s.newRange)
    }).OrderBy(s => s.index).ToArray();

    foreach (var batch in serializedBatches)
    {
      // Pre-increment gives consecutive ids: with lastContentId 7 and three batches, the writes
      // use 8, 9 and 10, and 10 is returned.
      await this.targetCoreDatabase.UpdateRangeAsync(transaction, changeLogKey, ++lastContentId, batch.byteList, ct).ConfigureAwait(false);
      // Pairs the id of the batch's final change with the content id just written.
      await this.targetCoreDatabase.UpdateLastChangeAsync(transaction, changeLogKey, batch.newRange.Last().Id.ToString(), lastContentId, ct).ConfigureAwait(false);
      // A change with a null Item counts as an activity change.
      activityChangeCount += batch.newRange.Count(w => w.Item == null);
    }
    // If no batch was taken, the incoming id comes back unchanged with a count of 0.
    return System.Tuple.Create(lastContentId, activityChangeCount);
  }
}
