// Stand-in for the outside shared library's global app settings (Finkit.ManicTime.Shared.AppSettings): named values read
// from and saved through the program's settings source.
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.AppSettings
{
    /// <summary>The names of the app settings; only its members' names are used, as keys.</summary>
    public interface IGlobalAppSettings
    {
        string LoggingDataDirectory { get; }

        string TemporaryDataDirectory { get; }

        string UserDataDirectory { get; }

        string DatabaseConnectionString { get; }
    }

    public interface IGlobalAppSettingsSnapshot
    {
        DynamicSettings Settings { get; }

        T Value<T>(Expression<Func<IGlobalAppSettings, T>> setting);
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        public static T Get<T>(this IGlobalAppSettingsSnapshot snapshot, string key) => snapshot.Settings.GetValue<T>(key);

        internal static string KeyOf<T>(Expression<Func<IGlobalAppSettings, T>> setting) =>
            ((MemberExpression)setting.Body).Member.Name;
    }

    public class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        public GlobalAppSettingsSnapshot(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; }

        public T Value<T>(Expression<Func<IGlobalAppSettings, T>> setting) =>
            Settings.GetValue<T>(GlobalAppSettingsSnapshotExtensions.KeyOf(setting));
    }

    public class GlobalAppSettings
    {
        private readonly MemorySettingsSource source;
        private readonly IDynamicSettingsSourceUpdater updater;

        public GlobalAppSettings(MemorySettingsSource source, IDynamicSettingsSourceUpdater updater)
        {
            this.source = source;
            this.updater = updater;
        }

        public IGlobalAppSettingsSnapshot GetCurrentSettings() => ToSnapshot();

        public IGlobalAppSettingsSnapshot ToSnapshot() => new GlobalAppSettingsSnapshot(source.Settings);

        public Task<GlobalAppSettingsUpdater> BeginUpdateAsync(CancellationToken cancellationToken) =>
            Task.FromResult(new GlobalAppSettingsUpdater(source.Settings, updater));
    }

    /// <summary>Collects changes to the settings; SaveAsync hands them to the settings source.</summary>
    public sealed class GlobalAppSettingsUpdater : IDisposable
    {
        private readonly IDynamicSettingsSourceUpdater updater;
        private DynamicSettings settings;

        public GlobalAppSettingsUpdater(DynamicSettings settings, IDynamicSettingsSourceUpdater updater)
        {
            this.settings = settings;
            this.updater = updater;
        }

        public void SetValue<T>(Expression<Func<IGlobalAppSettings, T>> setting, T value) =>
            settings = settings.SetValue(GlobalAppSettingsSnapshotExtensions.KeyOf(setting), value);

        public Task SaveAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return updater.UpdateAsync(settings, cancellationToken);
        }

        public void Dispose()
        {
        }
    }
}
