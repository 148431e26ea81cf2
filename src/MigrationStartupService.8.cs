using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The using block scopes this step's work, so it is closed even when the save throws or is
    /// cancelled.
    /// </summary>
    private async Task MigrateRecentSearchesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (SelfHolder177.duh(StringTable.dao(36580), null))
        {
            ErrorLogger.dgl(SelfHolder162.dtd(StringTable.dao(36593)));
            var recentSearches = SelfHolder441.eoq(sourceDatabaseReader, migrationInfo, cancellationToken);
            // A null result means nothing was found, so nothing is saved for recent searches.
            if (recentSearches == null)
                return;
            await SelfHolder442.eos(recentSearchesDatabase, recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
    {
        using (SelfHolder177.duh(StringTable.dao(36564), null))
        {
            ErrorLogger.dgl(SelfHolder162.dtd(StringTable.dao(36397)));
            var quickBooksSettings = QuickBooksSettingsMapper.BuildQuickBooksSettings(sourceDatabaseReader, cancellationToken);
            // Nothing is written when the source holds no QuickBooks settings.
            if (quickBooksSettings is null)
                return;
            await SelfHolder444.eow(quickBooksSettingsDatabase, quickBooksSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (SelfHolder177.duh(StringTable.dao(36364), null))
        {
            ErrorLogger.dgl(SelfHolder162.dtd(StringTable.dao(36371)));
            DynamicSettings settings = SelfHolder019.did();
            // The four steps share one settings value passed by ref, so each sees what the
            // previous ones filled in, and their order decides which one writes last.
            SelfHolder449.epg(this, migrationInfo, ref settings, cancellationToken);
            SelfHolder450.epi(this, ref settings, cancellationToken);
            SelfHolder451.epk(this, ref settings, cancellationToken);
            SelfHolder452.epm(this, ref settings, cancellationToken);
            await SelfHolder453.epo(settingsDatabase, settings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagSourcesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (SelfHolder177.duh(StringTable.dao(36457), null))
        {
            ErrorLogger.dgl(SelfHolder162.dtd(StringTable.dao(36478)));
            var tagSourceInstances = SelfHolder458.epy(sourceDatabaseReader, migrationInfo, cancellationToken);
            // Maps each source tag key to the id of its saved instance, so the combinations read
            // below can point at the new ids rather than the old keys.
            var tagIds = new Dictionary<int, int>();
            foreach (var tagSourceInstance in tagSourceInstances)
            {
                var tagKey = tagSourceInstance.Item1;
                var savedInstance = await SelfHolder461.eqe(tagSourceInstanceDatabase, tagSourceInstance.Item2, cancellationToken).ConfigureAwait(false);
                SelfHolder249.dzv(tagIds, tagKey, SelfHolder466.eqo(savedInstance));
            }

            // Must run after every tag source instance is saved, since combinations are resolved
            // through tagIds; running it earlier would see an empty map.
            var tagCombinations = SelfHolder467.eqq(sourceDatabaseReader, tagIds, cancellationToken);
            foreach (var tagCombination in tagCombinations)
            {
                await SelfHolder468.eqs(tagCombinationListDatabase, tagCombination, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
