/*
 * Writes migrated data into the target store inside a transaction that the caller supplies, so
 * committing or rolling back is left to the caller. Change logs, environment documents and view
 * timelines go through the document database, while change-log content, change rows and named
 * sequence counters are written as raw rows and SQL. The constructor registers the view timeline
 * mapping, so it is in place before any create call. The Update wrappers at the end route to the
 * create and set methods, and UpdateLastChangeAsync parses its sequence text with int.Parse before
 * any SQL runs, so text that is not a number throws there.
 */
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
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class TargetCoreDatabase
    {
        private readonly SqlDocumentDatabase documentDatabase;
        /// <summary>
        /// Resolves the content table for a change log; change rows instead go to a table named by
        /// the change log key itself.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider;

        public TargetCoreDatabase(SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider)
        {
            this.documentDatabase = documentDatabase;
            this.sqlTimelineDatabaseProvider = sqlTimelineDatabaseProvider;
            // A view timeline gets its id, change timestamp and updated time from the store.
            documentDatabase.Configure<ViewTimeline>(c => c
                .Id(x => x.TimelineId, true)
                .ChangeTime(x => x.Timestamp)
                .UpdatedTime(x => x.UpdatedUtcTime, true)
                .Metadata((x, metadata) => x.With(v => { v.TimelineId = metadata.Id; v.Timestamp = metadata.Timestamp; v.UpdatedUtcTime = metadata.UpdatedTime; })));
        }

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // Queries by the one key. SingleOrDefault then gives the default for no match and
                // throws if several documents share the key, and whichever result it gives is what
                // gets converted.
                var changeLogDtos = await documentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithKeys(changeLogKey), cancellationToken).ConfigureAwait(false);
                return changeLogDtos.SingleOrDefault().To<SqlChangeLog>();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // The log is converted to its stored form, updated, and the stored result is
                // converted back, so callers receive the update's result rather than the object
                // they passed in.
                var changeLogDto = await documentDatabase.UpdateAsync<ChangeLogDto>(transaction, changeLog.To<ChangeLogDto>(), cancellationToken).ConfigureAwait(false);
                return changeLogDto.To<SqlChangeLog>();
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // The task is returned without being awaited, so the measured scope closes when
                // the call returns, not when the write finishes; the same holds for the other
                // non-async methods here.
                return documentDatabase.CreateAsync(transaction, new NamePair().With(x => x.EnvironmentID = environmentId), cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // A missing name or type, or a timeline that its plugin helper rejects, skips creation
            // and returns a completed task with null, so callers must handle a null timeline.
            if (sourceTimeline.Name == null || sourceTimeline.Key == null || !TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo, out var viewTimelineKey, out var sourceAddress, out var schemaName, out var properties))
            {
                return Task.FromResult<ViewTimeline>(null);
            }
            using (DebugServices.Performance.Measure())
            {
                // Key, schema name, address and properties come from the plugin helper's output,
                // while the rest is copied from the source timeline; id and timestamps are left
                // for the store to fill through the constructor's mapping.
                var viewTimeline = new ViewTimeline().With(x =>
                {
                    x.TimelineKey = viewTimelineKey;
                    x.DisplayName = sourceTimeline.Name;
                    x.SchemaName = schemaName;
                    // The source's schema is kept as the base, next to the schema name the helper
                    // derived.
                    x.BaseSchemaName = sourceTimeline.SchemaName;
                    x.DisplayOrder = sourceTimeline.DisplayOrder;
                    x.SourceType = sourceTimeline.SourceType;
                    x.SourceAddress = sourceAddress;
                    x.UpdateInterval = sourceTimeline.UpdateInterval;
                    x.Properties = properties;
                });
                return documentDatabase.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                var dbTable = sqlTimelineDatabaseProvider.GetChangeLogContentTable(changeLogKey);
                // Writes a single row pairing the content id with its serialized bytes.
                return transaction.InsertAsync(dbTable, new[] { new DbRow(contentId, content) }, cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogKey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (DebugServices.Performance.Measure())
            {
                // The change log key is the table name. Doubling any embedded double quote keeps
                // it one quoted identifier, so a"b becomes "a""b". Values are passed as parameters
                // named after the arguments, giving for key Log1: INSERT INTO "Log1" ("Sequence",
                // "ContentId") VALUES (@lastSequence, @contentId).
                var commandText = "INSERT INTO \"" + changeLogKey?.Replace("\"", "\"\"") + "\" (\"Sequence\", \"ContentId\") VALUES (@" + nameof(lastSequence) + ", @" + nameof(contentId) + ")";
                return transaction.QueryAsync(commandText, DbQueryParameter.Create(nameof(lastSequence), lastSequence), DbQueryParameter.Create(nameof(contentId), contentId), cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            // An upsert: the update is tried first, and the query result is read as the count of
            // affected rows.
            var commandText = "UPDATE s SET Value = @" + nameof(value) + " FROM \"_Sequences\" s WHERE Name = @" + nameof(name);
            var updatedRows = await transaction.QueryAsync(commandText, DbQueryParameter.Create(nameof(name), name), DbQueryParameter.Create(nameof(value), value), cancellationToken).ConfigureAwait(false);
            // A nonzero count means the name already had a row. For example, a first call with
            // ("log", 5) finds no row and inserts, and a later call with ("log", 7) updates that
            // row.
            if (updatedRows != 0)
            {
                return;
            }
            // Only reached when no row matched the name, so a counter is inserted once and updated
            // afterwards.
            var insertCommandText = "INSERT INTO \"_Sequences\" (Name, Value) VALUES (@" + nameof(name) + ", @" + nameof(value) + ")";
            await transaction.QueryAsync(insertCommandText, DbQueryParameter.Create(nameof(name), name), DbQueryParameter.Create(nameof(value), value), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Stores one serialized batch of changes as the change log's content row with this id.</summary>
        public Task UpdateRangeAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken) =>
            CreateContentRowAsync(transaction, changeLogKey, contentId, content, cancellationToken);

        /// <summary>Records the sequence of a batch's last change against the batch's content id.</summary>
        public Task UpdateLastChangeAsync(IDatabaseTransaction transaction, string changeLogKey, string lastSequence, int contentId, CancellationToken cancellationToken) =>
            CreateChangeRowAsync(transaction, changeLogKey, int.Parse(lastSequence), contentId, cancellationToken);

        /// <summary>Stamps the change log's counter: the number of content rows it holds.</summary>
        public Task UpdateCounterAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken) =>
            SetSequenceAsync(transaction, name, value, cancellationToken);
    }
}
