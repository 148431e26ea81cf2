/*
 * Holds dynamic settings in memory and lets them be replaced through the updater interface.
 * UpdateAsync calls SetSettings and returns an already completed task, so awaiting callers don't
 * wait.
 */
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace CyveTor.Client.Win.Migrator
{
    public class MigratorSettingsSourceSource :
        MemorySettingsSource,
        IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(
            DynamicSettings settings)
            : base(settings)
        {
        }

        public Task UpdateAsync(
            DynamicSettings settings,
            CancellationToken cancellationToken)
        {
            SetSettings(settings);
            return Task.FromResult(true);
        }
    }
}
