/*
 * Runs as a startup service that prepares a configuration migration. StartAsync resolves the
 * source, temporary and target database paths from the current app settings, registers a
 * MigrateConfiguration in the existing Autofac container, and migrates user configuration through
 * DataMigrator. It then copies the source database to a temporary export path and saves settings
 * that point at a fresh temporary SQLite database. StopAsync finishes only when
 * Program.IsMigrationSuccessful is set: it moves the temporary target into place and may delete
 * the source. StopAsync relies on the path fields that StartAsync assigns.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Infrastructure;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

public class MigrateConfigurationStartupService : IStartupService
{
    /// <summary>
    /// Fallback source file name, used only when the UserDataDirectory setting is null.
    /// </summary>
    private const string SourceDatabaseFileName = "ManicTime.sdf";
    private const string TargetDatabaseFileName = "ManicTimeCore.db";

    private readonly GlobalAppSettings appSettings;
    private readonly ISqliteConnectionStringFactory sqliteConnectionStringFactory;
    private readonly IContainer container;
    private readonly ProgressReport progressReport;
    private readonly TempFileHandler tempFileHandler;

    /// <summary>
    /// Assigned only in StartAsync; null! silences nullable warnings until then.
    /// </summary>
    private string SourceDatabasePath = null!;
    private string SourceExportDatabasePath = null!;
    private string TargetDatabasePath = null!;
    private string? UserDataDirectory;
    private string TemporaryTargetDatabasePath = null!;

    public MigrateConfigurationStartupService(
        GlobalAppSettings appSettings,
        ISqliteConnectionStringFactory sqliteConnectionStringFactory,
        IContainer container,
        ProgressReport progressReport,
        TempFileHandler tempFileHandler)
    {
        this.appSettings = appSettings;
        this.sqliteConnectionStringFactory = sqliteConnectionStringFactory;
        this.container = container;
        this.progressReport = progressReport;
        this.tempFileHandler = tempFileHandler;
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var settings = this.appSettings.GetCurrentSettings();
        // The UserDataDirectory value is used as a file name under LoggingDataDirectory. For
        // example, a null setting gives LoggingDataDirectory/ManicTime.sdf.
        var sourceFileName = settings.Value(x => x.UserDataDirectory)?.ToString() ?? SourceDatabaseFileName;
        this.SourceDatabasePath = Path.Combine(settings.Value(x => x.LoggingDataDirectory), sourceFileName);
        this.SourceExportDatabasePath = Path.Combine(settings.Value(x => x.TemporaryDataDirectory), this.GetTemporaryFileName(sourceFileName));
        this.TargetDatabasePath = Path.Combine(settings.Value(x => x.LoggingDataDirectory), TargetDatabaseFileName);
        this.TemporaryTargetDatabasePath = Path.Combine(settings.Value(x => x.TemporaryDataDirectory), this.GetTemporaryFileName(TargetDatabaseFileName));
        this.UserDataDirectory = settings.Value(x => x.UserDataDirectory)?.ToString();
        // All paths are assigned before this check, so StopAsync still has them if the service
        // fails here.
        if (!File.Exists(this.SourceDatabasePath))
        {
            ConsoleWriter.WriteEntry(new ConsoleEntry.Error($"Source database {this.SourceDatabasePath} do not exists"));
            return StartupServiceStartResult.Failed;
        }

        var configuration = new MigrateConfiguration(
            this.SourceDatabasePath,
            this.UserDataDirectory);

        ConsoleWriter.WriteEntry(new ConsoleEntry.Info("Migrating configuration"));
        var containerBuilder = new ContainerBuilder();
        containerBuilder.RegisterInstance(configuration);
        // Adds the registration to the already built container, so later resolutions receive this
        // configuration.
        containerBuilder.Update(this.container);
        this.MigrateUsersConfiguration(configuration, cancellationToken);

        using (ConsoleWriter.BeginSection("Copying source database", null))
        {
            // The reporter is sized by the source file length in bytes, which matches the unit the
            // copy reports against.
            var progress = this.progressReport.GetReporter(new FileInfo(this.SourceDatabasePath).Length, ProgressReport.DefaultStepWeight);
            // The export copy is written into the temporary directory, so it has to exist first.
            if (!Directory.Exists(settings.Value(x => x.TemporaryDataDirectory)))
            {
                Directory.CreateDirectory(settings.Value(x => x.TemporaryDataDirectory));
            }

            await FileHelper.CopyAsync(this.SourceDatabasePath, this.SourceExportDatabasePath, true, progress, cancellationToken).ConfigureAwait(false);
        }

        // Stops after the copy and before any change to the temporary target or the saved
        // settings.
        cancellationToken.ThrowIfCancellationRequested();
        // A leftover file would otherwise be opened as the new target, so it is deleted before the
        // connection string is built.
        if (File.Exists(this.TemporaryTargetDatabasePath))
        {
            File.Delete(this.TemporaryTargetDatabasePath);
        }

        var connectionString = this.sqliteConnectionStringFactory.Create(this.TemporaryTargetDatabasePath, "", true);
        // Acquiring the updater ignores cancellation; only the save below observes the token.
        using var appSettingsUpdater = await this.appSettings.BeginUpdateAsync(CancellationToken.None).ConfigureAwait(false);
        appSettingsUpdater.SetValue(x => x.UserDataDirectory, TargetDatabaseFileName);
        appSettingsUpdater.SetValue(x => x.DatabaseConnectionString, connectionString);
        await appSettingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Success;
    }

    private void MigrateUsersConfiguration(MigrateConfiguration migrateConfiguration, CancellationToken cancellationToken)
    {
        new DataMigrator(migrateConfiguration.SourceDatabasePath, migrateConfiguration.UserDataDirectory).MigrateUsersConfiguration(cancellationToken);
    }

    /// <summary>
    /// Runs whether or not StartAsync succeeded; only the progress completion happens
    /// unconditionally.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        if (Program.IsMigrationSuccessful)
        {
            ConsoleWriter.WriteEntry(new ConsoleEntry.Info("Moving migrated database"));
            // File.Move throws if TargetDatabasePath already exists.
            File.Move(this.TemporaryTargetDatabasePath, this.TargetDatabasePath);
            // StartAsync saved the target file name as UserDataDirectory, so the value read before
            // that decides: the source is deleted only when none was configured.
            if (string.IsNullOrEmpty(this.UserDataDirectory))
            {
                ConsoleWriter.WriteEntry(new ConsoleEntry.Info("Deleting source database"));
                File.Delete(this.SourceDatabasePath);
            }

            ConsoleWriter.WriteEntry(new ConsoleEntry.Info("Migration completed"));
        }

        // Completion is reported even when the migration did not succeed.
        this.progressReport.ReportCompleted();
        return Task.FromResult(true);
    }

    private string GetTemporaryFileName(string name)
    {
        // The path returned by GetLogPath gets a fixed suffix, giving a name that ends in
        // ".migrateconfiguration.tmp" for both the source export and the temporary target.
        return $"{this.tempFileHandler.GetLogPath(name)}.migrateconfiguration.tmp";
    }
}
