/*
 * Copies settings and fixed timeline entities from a source database into target structures during
 * startup migration. ApplySourceSettings and ApplyTargetSettings read values through
 * sourceDatabaseReader and fold them into a DynamicSettings passed by ref, replacing it with each
 * SetValue result. ReadChangeLogs resolves a fixed set of key hashes to source folders or groups,
 * throws when any is missing, and passes each to TryMigrateFolder or TryMigrateGroup with a shared
 * random sequence and index. ReadFolderChanges does the same for the folders of one source
 * timeline, and each step is timed with MeasureTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;

internal partial class MigrationStartupService : IStartupService
{
	private void ApplySourceSettings( ref DynamicSettings settings, CancellationToken cancellationToken )
	{
		using var mt = MeasureTime.Start( "Migrate persisted_setting" );

		var lastPomodoroStatus = sourceDatabaseReader.TryReadPersistedSetting( "lastpomodorostatus", cancellationToken );
		// No stored value means the settings are left untouched.
		if( !lastPomodoroStatus.HasValue )
			return;

		// A stored status of zero is not copied either, so the caller's settings keep whatever
		// they held.
		if( lastPomodoroStatus == 0 )
			return;

		// SetValue returns a new settings value, which replaces the caller's copy through the ref
		// parameter.
		settings = settings.SetValue( "lastpomodorostatus", lastPomodoroStatus.Value );
	}

	private void ApplyTargetSettings( MigrationInfo migration, ref DynamicSettings settings, CancellationToken cancellationToken )
	{
		using var mt = MeasureTime.Start( "Migrate settings" );

		// The tuple holds the last auto-tags update first and the settings DTOs second.
		var result = sourceDatabaseReader.ReadSettingsServerDtos( migrationService, migration, cancellationToken );
		var lastAutoTagsUpdate = result.Item1;
		var settingsServerDtos = result.Item2;
		if( settingsServerDtos.Any() == false )
			return;

		// The update is recorded on the migration before the DTO lookup below, so it is kept even
		// if that lookup throws.
		migration.AddLastAutoTagsUpdate( lastAutoTagsUpdate );
		// First throws InvalidOperationException when the list is non-empty but has no item with
		// this key.
		var lastAutoTagsUpdateSetting = settingsServerDtos.First( item => item.Key == "dailytutorial.lastautotagsupdate" );

		// Except removes the item by equality and also drops duplicate items, since it returns a
		// distinct set difference.
		var clearedSettings = settingsServerDtos.Except( new[] { lastAutoTagsUpdateSetting } ).ToArray();
		settings = settings.SetValue( "LastAutoTagsUpdate", lastAutoTagsUpdateSetting );
		settings = settings.SetValue( "SettingsDto", clearedSettings );
	}

	private async Task MigrateChangesAsync( MigrationInfo migration, CancellationToken cancellationToken )
	{
		using var mt = MeasureTime.Start( "Migrate timelines" );

		// The token is not passed to Task.Run, so only MigrateChangesInternal observes
		// cancellation.
		await Task.Run( async () => await MigrateChangesInternal( migration, cancellationToken ) );
	}

	private Change[] ReadChangeLogs( string changeLogName, ChangeLogSchema filesChangeLogSchema, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, string> entityKeysById, Dictionary<string, int> groupKeyMap, CancellationToken cancellationToken )
	{
		using var mt = MeasureTime.Start( "Read files" );
		// Only the document and computer-usage change logs produce changes; any other name falls
		// through to the empty array at the end.
		if( changeLogName.Equals( ChangeLogSchemas.Document.ChangeLogName ) )
		{
			var folderKeysHashes = new[]
														  {
															  DocumentFolderKeys.GetKeyHashFromKey(
																	DocumentFolderKeys.WebSites ),
															  DocumentFolderKeys.GetKeyHashFromKey(
																	DocumentFolderKeys.Files )
														  };

			var sourceFolders = sourceDatabaseReader.GetFolders( folderKeysHashes, cancellationToken );
			// ToDictionary throws if the reader returns two folders with the same Id.
			var folderKeysFolders = sourceFolders.ToDictionary(
												   sourceFolder => sourceFolder.Id );

			// Each key hash with no matching folder is reported by its display key, so if only the
			// Files folder exists the message names just the web sites key.
			var nonExistingFolders = folderKeysHashes.Where(
														 item =>
														 folderKeysFolders.Values.All(
															   folder => folder.Key != item ) )
												.Select(
														 DocumentFolderKeys.GetDisplayKeyFromKeyHash )
												.ToArray();
			if( nonExistingFolders.Any() )
			{
				throw new InvalidOperationException( "Missing document folders " +
													 string.Join( ", ", nonExistingFolders ) + "." );
			}

			var changes = new List<Change>();
			// The sequence starts null and the index at zero; TryMigrateFolder may update both
			// through ref, and the new values carry into the next iteration.
			RandomSequence randomSequence = null;
			var randomDocumentIndex = 0;

			// Folders are visited in key-hash order, web sites then files, whatever order the
			// reader returned them in; if several folders share a key, First takes the first one.
			foreach( var folderKeysFolder in folderKeysHashes.Select( item => folderKeysFolders.Values.First( folder => folder.Key == item
																									 ) ) )
			{
				TryMigrateFolder( changeLogName, folderKeysFolder.Id, folderIdMap,
							folderKeysFolders, changes, ref randomSequence,
							ref randomDocumentIndex );
			}

			return changes.ToArray();
		}

		if( changeLogName.Equals( ChangeLogSchemas.ComputerUsage.ChangeLogName ) )
		{
			var groupKeysHashes = new[]
												 {
													 ComputerUsageKeys.GetKeyHashFromKey(
														   ComputerUsageKeys.Active ),
													 ComputerUsageKeys.GetKeyHashFromKey(
														   ComputerUsageKeys.Away ),
													 ComputerUsageKeys.GetKeyHashFromKey(
														   ComputerUsageKeys.SessionLocked ),
													 ComputerUsageKeys.GetKeyHashFromKey(
														   ComputerUsageKeys.PowerOff ),
												 };
			// Groups are keyed by Id, and ToDictionary throws on a duplicate Id.
			var sourceGroups = sourceDatabaseReader.GetGroups( groupKeysHashes, cancellationToken );
			var idGroupKeysMap =
										   sourceGroups.ToDictionary( item => item.Id );
			var nonExistingGroups = groupKeysHashes.Where(
									item => idGroupKeysMap.Values.All( group => group.Key != item ) ).Select(
										ComputerUsageKeys.GetDisplayKeyFromKeyHash ).ToArray();

			if( nonExistingGroups.Any() )
			{
				throw new InvalidOperationException( "Missing group folders " +
													 string.Join( ", ", nonExistingGroups ) + "." );
			}

			var changes = new List<Change>();
			RandomSequence randomSequence = null;
			var randomDocumentIndex = 0;

			// Only folders that groups point to and that are not yet in folderIdMap are
			// loaded; groups with no folder are skipped here.
			var folderIds = idGroupKeysMap.Values.Where(
									item => item.FolderId.HasValue ).Select( item => item.FolderId.Value
									 ).Distinct().Where( item => !folderIdMap.ContainsKey( item ) ).ToArray();

			var folderIdFolderMap = new Dictionary<int,
												SourceFolder>();
			// The second folder query is skipped when no group needs a new folder.
			if( folderIds.Any() )
			{
				folderIdFolderMap.AddRange(
													   sourceDatabaseReader.GetFolders(
															 folderIds, cancellationToken ).ToDictionary(
															 item => item.Id ) );
			}

			// Groups are migrated in the fixed order active, away, session locked, power off,
			// sharing one change list and one random state.
			foreach( var sourceGroup in groupKeysHashes.Select( item => idGroupKeysMap
																					 .Values.First( group => group.Key == item )
					) )
			{
				TryMigrateGroup( changeLogName, filesChangeLogSchema, sourceGroup.Id, folderIdMap,
							groupIdMap, entityKeysById, idGroupKeysMap, folderIdFolderMap, changes,
							groupKeyMap, ref randomSequence, ref randomDocumentIndex );
			}
			return changes.ToArray();
		}

		// Callers get an empty array rather than null for unsupported change logs.
		return new Change[ 0 ];
	}

	private Change[] ReadFolderChanges( string changeLogName, int sourceTimelineId, Dictionary<int, int> folderIdMap, RandomSequence randomSequence, int randomDocumentIndex, CancellationToken cancellationToken )
	{
		using var mt = MeasureTime.Start( "Read files" );
		{
			// ToArray makes the folders be read once, so the id filter and the loop below both use
			// the same snapshot.
			var sourceFolders = sourceDatabaseReader.GetFolders( sourceTimelineId, cancellationToken ).ToArray();
			var folderIds = sourceFolders.Select( item => item.Id ).Distinct().Where( item => !folderIdMap.ContainsKey( item ) ).ToArray();

			// Returns nothing when every folder in this change log is already known in
			// folderIdMap.
			if( folderIds.Any() == false )
				return new Change[ 0 ];

			var changes = new List<Change>();

			foreach( var sourceFolder in sourceFolders )
			{
				// Every folder read is passed in, but the lookup holds only the folders not yet in
				// folderIdMap. The ref arguments change only this method's copies, so the
				// caller's sequence and index stay the same.
				TryMigrateFolder( changeLogName, sourceFolder.Id, folderIdMap,
							sourceFolders.Where( item => folderIds.Contains( item.Id ) ).ToDictionary( item => item.Id ),
							changes, ref randomSequence, ref randomDocumentIndex );
			}

			return changes.ToArray();
		}
	}
}
