/*
 * Copies tag-related data from a source database into target stores in a fixed order: timelines,
 * change log import, statistics, timesheets, then last active tag state. Each step method shown
 * here opens a log scope, logs a message, reads its data through the shared sourceDatabaseReader,
 * and writes to its own target database field. The cancellation token is passed to every read and
 * save.
 */
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage.Timesheets;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Each step is awaited before the next starts, so an exception or cancellation in one step
	/// stops all later steps.
	/// </summary>
	public async Task MigrateTags(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		await MigrateTimelines(migrationInfo, cancellationToken).ConfigureAwait(false);
		await ImportChangeLog(cancellationToken).ConfigureAwait(false);
		await MigrateStatistics(cancellationToken).ConfigureAwait(false);
		await MigrateTimesheets(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateActiveTags(cancellationToken).ConfigureAwait(false);
	}

	public async Task MigrateStatistics(CancellationToken cancellationToken)
	{
		using (LogScope.Begin(StringTable.Get(36713), null))
		{
			ErrorLogger.Log(LogMessage.Create(StringTable.Get(36734)));
			// All groups are built into an array before any save. Saves are then awaited one by
			// one, so a failure partway leaves the earlier groups already saved.
			StatisticsGroupDto[] groups = StatisticsMigrator.BuildStatisticsGroups(sourceDatabaseReader, cancellationToken);
			for (int index = 0; index < groups.Length; index++)
			{
				StatisticsGroupDto group = groups[index];
				await statisticsDatabase.SaveAsync(group, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	public async Task MigrateTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (LogScope.Begin(StringTable.Get(36694), null))
		{
			ErrorLogger.Log(LogMessage.Create(StringTable.Get(36516)));
			// The whole timesheet set is read up front, using migrationInfo, and saved in array
			// order. As with statistics, an empty array saves nothing.
			Timesheet[] timesheets = sourceDatabaseReader.ReadTimesheets(migrationInfo, cancellationToken);
			for (int index = 0; index < timesheets.Length; index++)
			{
				Timesheet timesheet = timesheets[index];
				await timesheetDatabase.SaveTimesheet(timesheet, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	public async Task MigrateActiveTags(CancellationToken cancellationToken)
	{
		using (LogScope.Begin(StringTable.Get(36540), null))
		{
			ErrorLogger.Log(LogMessage.Create(StringTable.Get(36493)));

			// Each of the four pieces of state is read and checked separately. A null result skips
			// only its own update, so any subset may be migrated.
			LastActiveTagController lastActiveTagController = sourceDatabaseReader.ReadLastActiveTagController(cancellationToken);
			if (lastActiveTagController != null)
			{
				await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
			}

			LastStopwatchTag lastStopwatchTag = sourceDatabaseReader.ReadLastStopwatchTag(cancellationToken);
			if (lastStopwatchTag != null)
			{
				await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
			}

			LastTimerDurations lastTimerDurations = sourceDatabaseReader.ReadLastTimerDurations(cancellationToken);
			if (lastTimerDurations != null)
			{
				await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
			}

			LastPomodoroTag lastPomodoroTag = sourceDatabaseReader.ReadLastPomodoroTag(cancellationToken);
			if (lastPomodoroTag != null)
			{
				await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
