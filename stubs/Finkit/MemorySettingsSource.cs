// Stand-in for the outside shared library's settings sources (Finkit.ManicTime.Shared): settings held in memory.
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared
{
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; private set; }

        /// <summary>Replaces the held settings.</summary>
        protected void SetSettings(DynamicSettings settings)
        {
            Settings = settings;
        }
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }
}
