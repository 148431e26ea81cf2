/*
 * Wires a startup service that carries data from a source database into target stores, mainly by
 * holding the many target databases and services it is given. The constructor stores those
 * dependencies, opens one SQL database itself and builds a reader for the source database. The two
 * private helpers use that reader to copy tag shortcuts and pinned tags into a DynamicSettings
 * value that the caller passes by reference. Each helper runs inside its own log scope, and the
 * second sees the settings already changed by the first when both are called on the same value.
 */
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    /// <summary>
    /// Not injected directly: the constructor opens this database through databaseProvider, so it
    /// depends on the global settings and the configured user data directory.
    /// </summary>
    private readonly ISqlDatabase sqlDatabase;
    private readonly SqliteSqlDatabaseProvider databaseProvider;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly IMigrationService migrationService;
    /// <summary>
    /// Created in the constructor from the migration configuration rather than injected, so every
    /// instance reads from the source path it was configured with.
    /// </summary>
    private readonly SourceDatabaseReader sourceDatabaseReader;
    private const double completionPercent = 95d;

    /// <summary>
    /// Dependencies are stored as given; only sqlDatabase and sourceDatabaseReader are derived
    /// here, so the configuration must already hold the source path and user data directory.
    /// </summary>
    public MigrationStartupService(
        MigrateConfiguration configuration,
        SqliteSqlDatabaseProvider databaseProvider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase,
        GlobalAppSettings globalAppSettings,
        ProgressReport progressReport,
        StatisticsDatabase statisticsDatabase,
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        IMigrationService migrationService)
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.databaseProvider = databaseProvider;
        // The database name is the string setting read from a snapshot of the global settings,
        // joined directly to the user data directory with no separator added; the trailing null
        // adds nothing to the concatenated result.
        this.sqlDatabase = databaseProvider.GetDatabase(string.Concat(GlobalAppSettingsSnapshotExtensions.Get<string>(globalAppSettings.ToSnapshot(), StringTable.dao(36226)), configuration.UserDataDirectory, null));
        this.timelineService = timelineService;
        this.changeLogEntityKeyIndexDatabase = changeLogEntityKeyIndexDatabase;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.migrationService = migrationService;

        // The reader takes the source database path and the same user data directory used for the
        // target database path above.
        this.sourceDatabaseReader = new SourceDatabaseReader(
            configuration.SourceDatabasePath,
            configuration.UserDataDirectory
        );
    }

    /// <summary>
    /// The settings value is replaced rather than changed in place, so the ref parameter is what
    /// lets the caller see the updated settings.
    /// </summary>
    private void ApplyTagShortcuts(ref Finkit.ManicTime.Shared.DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36324), null))
        {
            TagShortcut[] tagShortcuts = sourceDatabaseReader.ReadTargetTagShortcuts(cancellationToken);
            // An empty result leaves the settings untouched, so no shortcut entry is written when
            // the source has none.
            if (tagShortcuts.Any<TagShortcut>())
            {
                settings = settings.SetValue(StringTable.dao(36343), tagShortcuts);
            }
        }
    }

    /// <summary>
    /// Follows the same ref pattern as ApplyTagShortcuts, but with a different guard on what gets
    /// written.
    /// </summary>
    private void ApplyPinnedTags(ref Finkit.ManicTime.Shared.DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (LogScope.Begin(StringTable.dao(36290), null))
        {
            PinnedTag[] pinnedTags = sourceDatabaseReader.ReadTargetPinnedTags(cancellationToken);
            // Unlike the shortcut helper, this checks only for null, so an empty array is still
            // written and replaces any existing pinned tags value.
            if (pinnedTags != null)
            {
                settings = settings.SetValue(StringTable.dao(36307), pinnedTags);
            }
        }
    }
}
