// Stand-in for the outside storage library's timelines (Shared.Storage.Timelines): a timeline owns one change log, stored in the target file.
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines
{
    public class TimelineType
    {
        public TimelineType(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public string TypeName => Key;
    }

    public class TimelineKey
    {
        public TimelineKey(TimelineType timelineType, string environmentId)
        {
            TimelineType = timelineType;
            EnvironmentId = environmentId;
        }

        public TimelineType TimelineType { get; }

        public string EnvironmentId { get; }
    }

    /// <summary>Id is the key of the timeline's change log, and the name of its change table.</summary>
    public class Timeline
    {
        public Timeline(string id, TimelineKey key, ChangeLogSchema schema)
        {
            Id = id;
            Key = key;
            Schema = schema;
        }

        public string Id { get; }

        public TimelineKey Key { get; }

        [JsonIgnore]
        public ChangeLogSchema Schema { get; }

        public string SchemaName => Schema.Name;
    }

    public interface ITimelineService
    {
        /// <summary>Creates a timeline of the schema for the environment, with its empty change log and tables.</summary>
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, ChangeLogSchema schema, string environmentId, CancellationToken cancellationToken);
    }

    public class TimelineService : ITimelineService
    {
        private readonly SqlDocumentDatabase documentDatabase;
        private readonly ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider;

        public TimelineService(SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider)
        {
            this.documentDatabase = documentDatabase;
            this.sqlTimelineDatabaseProvider = sqlTimelineDatabaseProvider;
            documentDatabase.Configure<Timeline>(c => c.Key(x => x.Id, key => key));
        }

        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, ChangeLogSchema schema, string environmentId, CancellationToken cancellationToken)
        {
            var timeline = new Timeline(Guid.NewGuid().ToString("N"), new TimelineKey(schema.Timeline, environmentId), schema);
            await sqlTimelineDatabaseProvider.CreateChangeLogTablesAsync(transaction, timeline.Id, cancellationToken).ConfigureAwait(false);
            await documentDatabase.CreateAsync(transaction, new ChangeLogDto { ChangeLog = new ChangeLog(timeline.Id, schema.Name), Table = timeline.Id }, cancellationToken).ConfigureAwait(false);
            return await documentDatabase.CreateAsync(transaction, timeline, cancellationToken).ConfigureAwait(false);
        }
    }
}
