using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Extensions;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// Writes migrated data into the target store; every call runs inside the caller's transaction,
    /// which owns commit and rollback.
    /// </summary>
    public class TargetCoreDatabase
    {
        private readonly SqlDocumentDatabase documentDatabase;
        private readonly ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider;

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                var changeLogDtos = await documentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithKeys(changeLogKey), cancellationToken).ConfigureAwait(false);
                // SingleOrDefault yields null when no change log has this key and throws when
                // several do.
                return changeLogDtos.SingleOrDefault().To<SqlChangeLog>();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                var changeLogDto = await documentDatabase.UpdateAsync<ChangeLogDto>(transaction, changeLog.To<ChangeLogDto>(), cancellationToken).ConfigureAwait(false);
                return changeLogDto.To<SqlChangeLog>();
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // The new environment document carries only the environment id.
                return documentDatabase.CreateAsync(transaction, new NamePair().With(x => x.EnvironmentID = environmentId), cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // Any missing source or migration field skips creation and returns a completed task
            // with null, so callers must handle a null timeline.
            if (sourceTimeline.Name == null || sourceTimeline.Rules == null || migrationInfo.Settings == null || migrationInfo.SourceDbInfo == null || migrationInfo.TargetDbInfo == null)
            {
                return Task.FromResult<ViewTimeline>(null);
            }
            using (DebugServices.Performance.Measure())
            {
                var viewTimeline = new ViewTimeline().With(x =>
                {
                    x.TimelineKey = timelineKey;
                    x.Name = sourceTimeline.Name;
                    x.Rules = sourceTimeline.Rules;
                    x.AnonymousSettings = migrationInfo.Settings.Anonymous;
                    x.Type = sourceTimeline.Type;
                    // An empty tag folder is stored as null, so empty and missing are stored the
                    // same way.
                    x.TagFolder = !String.IsNullOrEmpty(sourceTimeline.TagFolder) ? sourceTimeline.TagFolder : null;
                    x.GroupFolder = sourceTimeline.GroupFolder;
                    x.Color = sourceTimeline.Color;
                    x.FileExtensions = sourceTimeline.FileExtensions;
                    x.SourceBrowsers = sourceTimeline.SourceBrowsers;
                    x.FillGaps = migrationInfo.SourceDbInfo.FillGaps;
                    x.TagIds = migrationInfo.TargetDbInfo.TagIds;
                });
                return documentDatabase.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                var dbTable = sqlTimelineDatabaseProvider.GetChangeLogContentTable(changeLogKey);
                // Inserts one row pairing the content id with its bytes into the change log's own
                // content table.
                return transaction.InsertAsync(dbTable, new[] { new DbRow(contentId, content) }, cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogkey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // The change-log key is used as the table name and cannot be bound as a parameter,
                // so it is quoted as an identifier with embedded double quotes doubled; a null key
                // yields an empty quoted name.
                var commandText = "INSERT INTO \"" + changeLogkey?.Replace("\"", "\"\"") + "\" (\"Sequence\", \"ContentId\") VALUES (@" + nameof(lastSequence) + ", @" + nameof(contentId) + ")";
                return transaction.QueryAsync(commandText, DbQueryParameter.Create(nameof(lastSequence), lastSequence), DbQueryParameter.Create(nameof(contentId), contentId), cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            // Update first and insert only when no row matched, so calling this again for the same
            // name overwrites the value instead of adding a duplicate row.
            var commandText = "UPDATE s SET Value = @" + nameof(value) + " FROM \"_Sequences\" s WHERE Name = @" + nameof(name);
            var updatedRows = await transaction.QueryAsync(commandText, DbQueryParameter.Create(nameof(name), name), DbQueryParameter.Create(nameof(value), value), cancellationToken).ConfigureAwait(false);
            // A nonzero count means the sequence row already existed and now holds the new value.
            if (updatedRows != 0)
            {
                return;
            }
            // Reached only when no row has this name; the update and insert run in the same
            // transaction but nothing here locks the name between them.
            var insertCommandText = "INSERT INTO \"_Sequences\" (Name, Value) VALUES (@" + nameof(name) + ", @" + nameof(value) + ")";
            await transaction.QueryAsync(insertCommandText, DbQueryParameter.Create(nameof(name), name), DbQueryParameter.Create(nameof(value), value), cancellationToken).ConfigureAwait(false);
        }
    }
}
