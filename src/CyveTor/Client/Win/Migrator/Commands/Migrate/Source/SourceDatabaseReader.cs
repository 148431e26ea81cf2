/*
 * Reads a SQL Server Compact database, optionally password-protected, and turns its tables into
 * Source* objects for the migrate command. The connection string is the only state: the
 * constructor builds it once, and most methods open their own connection through OpenConnection,
 * which the constructor does not call. Most methods also wrap their work in a Timing scope and
 * check cancellation once the connection is open. Tables that hold one stored document are read
 * with ExecuteScalar and deserialized with Newtonsoft.Json using SerializerSettings.Default.
 * Tables with many rows are mapped by a per-type Map delegate and handed out lazily with yield,
 * which keeps the connection open until the caller stops enumerating.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// Built once and reused for every connection, so the reader holds no open connection
		/// between calls.
		/// </summary>
		private readonly string connectionString;


		public SourceDatabaseReader(string databasePath, string databasePassword)
		{
			var connectionStringBuilder = new SqlCeConnectionStringBuilder { DataSource = databasePath };
			// A null or empty password leaves Password unset, so the connection string carries no
			// password entry.
			if (!string.IsNullOrEmpty(databasePassword))
				connectionStringBuilder.Password = databasePassword;
			connectionString = connectionStringBuilder.ConnectionString;
		}

		/// <summary>
		/// Returns null when the scalar query yields null; otherwise the stored JSON text is
		/// deserialized into the settings object.
		/// </summary>
		public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
		{
			// The timing scope is named like "SourceDatabaseReader.GetDatabaseSettings" and covers
			// opening the connection, the query and deserialization.
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetDatabaseSettings)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				// Checked after the connection opens, so a cancellation that arrives during
				// opening stops the method before the query runs.
				cancellationToken.ThrowIfCancellationRequested();
				var query = "select Settings from DatabaseSettings";
				var databaseSettingsRaw = connection.ExecuteScalar<string>(query);
				if (databaseSettingsRaw == null)
					return null;

				var databaseSettings =
					JsonConvert.DeserializeObject<SourceDatabaseSettings>(databaseSettingsRaw, SerializerSettings.Default);
				return databaseSettings;
			}
		}

		public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
		{
			// now() is selected with each row under the alias Now, so every timeline row carries
			// the time the query ran; no parameters are needed.
			const string query = "select Id, FolderId, now() as Now from Timelines";
			return GetTimelinesInternal(query, null, cancellationToken);
		}

		public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
		{
			// :TimelineId is a named placeholder, bound from the dictionary below.
			const string query =
				"select Id, IsGroup, Name, StorageGuid, ParentKey, ParentId, Color, IconStorageGuid, IconKey, GroupId, FolderKey, Tags, ParentFolderKey, LinkedTimelineKey from Folders where TimelineId = :TimelineId";
			var parameters = new Dictionary<string, object>
			{
				{"TimelineId", timelineId},
			};
			return GetFoldersInternal(query, parameters, cancellationToken);
		}

		public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
		{
			const string query =
				"select Id, IsGroup, Name, StorageGuid, ParentKey, ParentId, Color, IconStorageGuid, IconKey, GroupId, FolderKey, Tags, ParentFolderKey, LinkedTimelineKey from Folders where Id in (";
			// Each int id becomes a quoted literal, so ids 3 and 7 become '3' and '7', joined by
			// SeparateWithCommas inside the parentheses.
			var queryPlus = query + SourceFolder.SeparateWithCommas(folderIds.Select(x => "'" + x + "'")) + ")";

			return GetFoldersInternal(queryPlus, null, cancellationToken);
		}

		public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
		{
			const string query =
				"select Id, IsGroup, Name, StorageGuid, ParentKey, ParentId, Color, IconStorageGuid, IconKey, GroupId, FolderKey, Tags, ParentFolderKey, LinkedTimelineKey from Folders where FolderKey in (";
			// Each key gets its own parameter named by its position, so ["a","b"] gives FolderKey0
			// = "a" and FolderKey1 = "b". Indexes keep the names unique even when the same key
			// appears twice.
			var parameters = folderKeys
				.Select((x, i) => new KeyValuePair<string, object>("FolderKey" + i, x))
				.ToDictionary(x => x.Key, x => x.Value);
			// The placeholders are named, so the order in which the dictionary lists its keys does
			// not affect which value each one binds.
			var queryPlus = query + SourceFolder.SeparateWithCommas(parameters.Keys.Select(x => ":" + x)) + ")";

			return GetFoldersInternal(queryPlus, parameters, cancellationToken);
		}

		public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
		{
			const string query =
				"select GroupId, FolderId, FolderKey from [Groups] where GroupId in (";
			// Uses the same quoted-literal scheme as GetFolders with int ids, applied to the
			// GroupId column.
			var queryPlus = query + SourceFolder.SeparateWithCommas(groupIds.Select(x => "'" + x + "'")) + ")";

			return GetGroupsInternal(queryPlus, null, cancellationToken);
		}

		public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
		{
			const string query =
				"select GroupId, FolderId, FolderKey from [Groups] where FolderKey in (";
			// The keys are matched against the FolderKey column of [Groups], so the parameters
			// reuse the FolderKey prefix with positional indexes.
			var parameters = groupKeys
				.Select((x, i) => new KeyValuePair<string, object>("FolderKey" + i, x))
				.ToDictionary(x => x.Key, x => x.Value);
			var queryPlus = query + SourceFolder.SeparateWithCommas(parameters.Keys.Select(x => ":" + x)) + ")";

			return GetGroupsInternal(queryPlus, parameters, cancellationToken);
		}

		public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
		{
			const string query =
				"select GrouplistId, FolderId, StorageGuid from [Grouplists] where GrouplistId in (";
			// Uses the same quoted-literal scheme, applied to GrouplistId.
			var queryPlus = query + SourceFolder.SeparateWithCommas(groupListIds.Select(x => "'" + x + "'")) + ")";

			return GetGroupListsInternal(queryPlus, null, cancellationToken);
		}

		/// <summary>
		/// COUNT(Start) counts only rows whose Start is not null. The count is returned at once
		/// rather than lazily.
		/// </summary>
		public int CountActivities(int timelineId, CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(CountActivities)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();
				// timelineId is an int, so interpolating it places only digits and an optional
				// sign into the SQL.
				var query = $"select COUNT(Start) from Activities where TimelineId = {timelineId}";
				return connection.ExecuteScalar<int>(query);
			}
		}

		/// <summary>
		/// Iterator method: nothing runs, including opening the connection, until the caller starts
		/// enumerating. Rows come newest first because of order by Start desc.
		/// </summary>
		public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetActivities)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();
				var query =
					$"select FolderKey, SourceStorageGuid, Start, Stop, Tags, Schedules, TrackingCommentMd5, TrackingCommentId from Activities where TimelineId = {timelineId} order by Start desc";
				var activities = connection.ReadAll(query,
					SourceActivity.Map);
				// Yielding inside both using blocks keeps the connection and timing scope alive
				// until enumeration finishes or the enumerator is disposed, whatever ReadAll
				// returns.
				foreach (var activity in activities)
				{
					yield return activity;
				}
			}
		}



		/// <summary>
		/// Opens and immediately closes a connection. The method returns only if OpenConnection
		/// succeeds with the stored password; otherwise OpenConnection's exception reaches the
		/// caller.
		/// </summary>
		public void AssertPassword(CancellationToken cancellationToken)
		{
			using (OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		/// <summary>
		/// Lazy like GetActivities. Because the timing scope ends only when enumeration ends, the
		/// measured time includes however long the caller spends consuming rows.
		/// </summary>
		public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetGroupStatistics)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id, 
GroupFolderKey, 
GroupListGuid, 
Time, 
ClassName, 
SerializedCollection, 
PeriodFrom, 
PeriodTo, 
PeriodOption, 
TabIndex, 
CountSelected 
from GroupStatistics";

				var statistics = connection.ReadAll(query, SourceDbGroupStatistics.Map);
				foreach (var statistic in statistics)
				{
					yield return statistic;
				}
			}
		}

		/// <summary>
		/// Reads every TopStatistics row through SourceDbTopStatistics.Map, using the same lazy,
		/// connection-held enumeration.
		/// </summary>
		public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetTopStatistics)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id, 
PeriodFrom, 
PeriodTo, 
PeriodOption, 
Limit, 
TabIndex, 
GroupBy, 
StatisticsDataType, 
StatisticsMetadata, 
ShowComments, 
IncludeEmptyPeriods, 
GapPeriod, 
AnalyzePeriod,
SerializedTags,
AnalysisMode,
ChangesTrackingMode 
from TopStatistics";

				var statistics = connection.ReadAll(query, SourceDbTopStatistics.Map);
				foreach (var statistic in statistics)
				{
					yield return statistic;
				}
			}
		}

		/// <summary>
		/// Reads the folder-key and group-list links of group statistics from
		/// GroupStatistics_groups, one mapped object per row.
		/// </summary>
		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetGroupStatisticsGroup)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id, 
FolderKey, 
GroupListGuid 
from GroupStatistics_groups";

				var statistics = connection.ReadAll(query, SourceDbGroupStatisticsGroup.Map);
				foreach (var statistic in statistics)
				{
					yield return statistic;
				}
			}
		}

		/// <summary>
		/// Reads every Statistics row lazily through SourceDbStatistics.Map.
		/// </summary>
		public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetStatistics)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id, 
PeriodFrom, 
PeriodTo, 
PeriodOption, 
ClassName, 
Since, 
PrettyOutput, 
EmailRecipient
from Statistics";

				var statistics = connection.ReadAll(query, SourceDbStatistics.Map);
				foreach (var statistic in statistics)
				{
					yield return statistic;
				}
			}
		}

		/// <summary>
		/// Reads the folder and group-list links of Statistics_groups, with the same lazy pattern.
		/// </summary>
		public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetStatisticsGroups)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id, 
FolderKey,
GroupListGuid
from Statistics_groups";

				var statistics = connection.ReadAll(query, SourceDbStatisticsGroup.Map);
				foreach (var statistic in statistics)
				{
					yield return statistic;
				}
			}
		}

		/// <summary>
		/// Reads every timesheet row; the caller must finish or dispose the enumeration to release
		/// the connection.
		/// </summary>
		public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetTimesheets)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select 
Id,
GroupFolderKey,
TimelinesKey,
GroupListGuid,
Time
from Timesheets";

				var timesheets = connection.ReadAll(query, SourceTimeSheet.Map);
				foreach (var timesheet in timesheets)
				{
					yield return timesheet;
				}
			}
		}

		/// <summary>
		/// Reads every tag shortcut row lazily through SourceTagShortcut.Map.
		/// </summary>
		public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetTagShortcuts)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select Id, Name, Time, TagParts from TagShortcuts";

				var tagShortcuts = connection.ReadAll(query, SourceTagShortcut.Map);
				foreach (var tagShortcut in tagShortcuts)
				{
					yield return tagShortcut;
				}
			}
		}

		/// <summary>
		/// The pinned tags are stored as one serialized document in _PinnedTags. It is
		/// deserialized, then flattened into an array by ToTags. The method returns null when the
		/// scalar is null.
		/// </summary>
		public PinnedTags.SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetPinnedTags)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = "select SerializedTags from _PinnedTags";

				var serializedTags = connection.ExecuteScalar<string>(query);
				if (serializedTags == null)
					return null;

				var tagDocument =
					JsonConvert.DeserializeObject<PinnedTags.SourcePinnedTagsDocument>(serializedTags, SerializerSettings.Default);

				return tagDocument.ToTags();
			}
		}

		/// <summary>
		/// Unlike the iterator methods, this one returns eagerly: a single Data value is read, null
		/// passes through as null, and any other value is deserialized as JSON.
		/// </summary>
		public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetLastActiveTagController)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select Data from _LastActiveTagController";

				var jsonString = connection.ExecuteScalar<string>(query);
				if (jsonString == null)
					return null;
			
				return
					JsonConvert.DeserializeObject<SourceLastActiveTagController>(jsonString, SerializerSettings.Default);
			}
		}

		/// <summary>
		/// Uses the same single-row JSON pattern, applied to _LastStopwatchTag.
		/// </summary>
		public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetLastStopwatchTag)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select Data from _LastStopwatchTag";

				var jsonString = connection.ExecuteScalar<string>(query);
				if (jsonString == null)
					return null;

				return
					JsonConvert.DeserializeObject<SourceLastStopwatchTag>(jsonString, SerializerSettings.Default);
			}
		}

		/// <summary>
		/// Uses the same single-row JSON pattern, applied to _LastTimerDurations; a null Data value
		/// gives null.
		/// </summary>
		public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(GetLastTimerDurations)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = @"select Data from _LastTimerDurations";

				var jsonString = connection.ExecuteScalar<string>(query);
				if (jsonString == null)
					return null;

				return
					JsonConvert.DeserializeObject<SourceLastTimerDurations>(jsonString, SerializerSettings.Default);
			}
		}
	}
}
