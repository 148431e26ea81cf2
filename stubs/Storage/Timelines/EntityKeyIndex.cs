// Stand-in for the outside storage library's entity-key index of change logs (Shared.Storage.Timelines.ChangeLogs.Indexes*), in the target SQLite file.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs.Indexes;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes
{
    /// <summary>What an index update wrote: the change log's name and the number of keys added.</summary>
    public class ChangeLogIndex
    {
        public ChangeLogIndex(string changeLogName, int count)
        {
            ChangeLogName = changeLogName;
            Count = count;
        }

        public string ChangeLogName { get; }

        public int Count { get; }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>The key of one entity in a change log, with the sequence of the change that defined it.</summary>
    public class EntityKeyItem
    {
        public EntityKeyItem(string entityType, string key, int sequence, int entityId)
        {
            EntityType = entityType;
            Key = key;
            Sequence = sequence;
            EntityId = entityId;
        }

        public string EntityType { get; }

        public string Key { get; }

        public int Sequence { get; }

        public int EntityId { get; }
    }

    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task<ChangeLogIndex> AddAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] items, CancellationToken cancellationToken);
    }

    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        private static readonly DbTable table = new DbTable("_EntityKeyIndex", "ChangeLog", "EntityType", "Key", "Sequence", "EntityId");

        public async Task<ChangeLogIndex> AddAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] items, CancellationToken cancellationToken)
        {
            using (var command = ((DatabaseTransaction)transaction).CreateCommand(
                "CREATE TABLE IF NOT EXISTS \"_EntityKeyIndex\" (ChangeLog TEXT NOT NULL, EntityType TEXT NOT NULL, Key TEXT NOT NULL, Sequence INTEGER NOT NULL, EntityId INTEGER NOT NULL)"))
            {
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            await transaction.InsertAsync(table, items.Select(x => new DbRow(changeLog.Name, x.EntityType, x.Key, x.Sequence, x.EntityId)).ToArray(), cancellationToken).ConfigureAwait(false);
            return new ChangeLogIndex(changeLog.Name, items.Length);
        }
    }
}
