/*
 * Copies settings data from the source database into the target stores, with one step each for
 * recent searches, QuickBooks settings, dynamic settings and tag sources. Each step opens a log
 * scope and logs an entry. It then reads or builds data through the shared sourceDatabaseReader
 * and saves it through a matching database object, passing the cancellation token along. The
 * recent-search and QuickBooks steps return without saving when nothing comes back.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;

internal partial class MigrationStartupService : IStartupService
{
    private async Task MigrateRecentSearchesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36580), null))
        {
            ErrorLogger.Log(LogMessage.Create(StringTable.dao(36593)));
            var recentSearches = sourceDatabaseReader.ReadRecentSearches(migrationInfo, cancellationToken);
            // A null result means there is nothing to migrate, so the update is skipped.
            if (recentSearches == null)
                return;
            await recentSearchesDatabase.UpdateRecentSearchesAsync(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36564), null))
        {
            ErrorLogger.Log(LogMessage.Create(StringTable.dao(36397)));
            var quickBooksSettings = QuickBooksSettingsMapper.BuildQuickBooksSettings(sourceDatabaseReader, cancellationToken);
            if (quickBooksSettings is null)
                return;
            await quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36364), null))
        {
            ErrorLogger.Log(LogMessage.Create(StringTable.dao(36371)));
            // One settings value is passed by ref through the Apply calls, so each call may change
            // or replace what the next one receives and works on the result of those before it.
            DynamicSettings settings = new DynamicSettings();
            ApplyTargetSettings(migrationInfo, ref settings, cancellationToken);
            ApplySourceSettings(ref settings, cancellationToken);
            ApplyTagShortcuts(ref settings, cancellationToken);
            ApplyPinnedTags(ref settings, cancellationToken);
            await settingsDatabase.SaveAsync(settings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagSourcesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36457), null))
        {
            ErrorLogger.Log(LogMessage.Create(StringTable.dao(36478)));
            var tagSourceInstances = TagSourceHelper.CreateTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken);
            // Maps each source tag key (Item1) to the id its saved instance received; Add throws
            // if the same key appears twice.
            var tagIds = new Dictionary<int, int>();
            foreach (var tagSourceInstance in tagSourceInstances)
            {
                var tagKey = tagSourceInstance.Item1;
                var savedInstance = await tagSourceInstanceDatabase.SaveAsync(tagSourceInstance.Item2, cancellationToken).ConfigureAwait(false);
                tagIds.Add(tagKey, savedInstance.TagSourceInstanceId);
            }

            // Cache documents are built only after every instance has been saved, because they
            // need the ids collected in tagIds.
            var tagCombinations = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(sourceDatabaseReader, tagIds, cancellationToken);
            foreach (var tagCombination in tagCombinations)
            {
                await tagCombinationListDatabase.SaveTagCombinationListAsync(tagCombination, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
