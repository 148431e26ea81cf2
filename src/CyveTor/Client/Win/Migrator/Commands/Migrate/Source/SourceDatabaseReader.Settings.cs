using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// Returns null when persisted_setting holds no row of that name or its value is null.
		/// </summary>
		public int? TryReadPersistedSetting(string name, CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{nameof(TryReadPersistedSetting)}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				const string query = "select Value from persisted_setting where Name = @Name";

				return connection.ExecuteScalar<int?>(query, new KeyValuePair<string, object>("Name", name));
			}
		}

		/// <summary>
		/// Reads the settings every source server holds in its user preferences, with the time of the
		/// last auto tags update taken from the dailytutorial.lastautotagsupdate setting (null when
		/// there is none).
		/// </summary>
		public Tuple<DateTime?, SettingsServerDto[]> ReadSettingsServerDtos(IMigrationService migrationService, MigrationInfo migration, CancellationToken cancellationToken)
		{
			var settingsServerDtos = ReadServers(cancellationToken)
				.Where(server => server.UserPreferences != null)
				.SelectMany(server => JsonConvert.DeserializeObject<SettingsServerDto[]>(server.UserPreferences, SerializerSettings.Default))
				.ToArray();
			var lastAutoTagsUpdate = settingsServerDtos
				.Where(item => item.Key == "dailytutorial.lastautotagsupdate")
				.Select(item => (DateTime?)DateTime.Parse(item.Settings, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind))
				.FirstOrDefault();
			return Tuple.Create(lastAutoTagsUpdate, settingsServerDtos);
		}

		public TagShortcut[] ReadTargetTagShortcuts(CancellationToken cancellationToken)
		{
			return GetTagShortcuts(cancellationToken)
				.Select(item => new TagShortcut { Name = item.Name, Time = item.Time, TagParts = item.TagParts })
				.ToArray();
		}

		/// <summary>
		/// Null when the source holds no pinned tags.
		/// </summary>
		public PinnedTag[] ReadTargetPinnedTags(CancellationToken cancellationToken)
		{
			return GetPinnedTags(cancellationToken)?
				.Select(item => new PinnedTag { TagParts = item.TagParts })
				.ToArray();
		}
	}
}
