using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Runs every migration step in turn; the migration counts as successful only once all of them have run.
    /// </summary>
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var migrationInfo = new MigrationInfo();
        await MigrateTags(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateRecentSearchesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksSettingsAsync(cancellationToken).ConfigureAwait(false);
        await MigrateDynamicSettingsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateTagSourcesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        MigrationResult.Completed = true;
        return StartupServiceStartResult.Stopped;
    }
}
