// Stand-in for the outside storage library's SQL change-log tables (Shared.Storage.Databases.Sql.Timelines), in the target SQLite file.
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Databases.Sql.Timelines
{
    public interface ISqlTimelineDatabaseProvider
    {
        /// <summary>The table of a change log's contents: the serialized batches of its changes, by content id.</summary>
        DbTable GetChangeLogContentTable(string changeLogKey);

        /// <summary>Creates the change table (named by the key: sequence of a batch's last change, content id) and the content table.</summary>
        Task CreateChangeLogTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken);
    }

    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public SqlTimelineDatabaseProvider(SqlDocumentDatabase documentDatabase)
        {
            // A change log document is found by its name and updated by the id kept in the change log.
            documentDatabase.Configure<ChangeLogDto>(c => c
                .Id(x => x.ChangeLog.Id, false)
                .Key(x => x.ChangeLog.Name, key => key)
                .Metadata((x, metadata) => { x.ChangeLog.Id = metadata.Id; return x; }));
        }

        public DbTable GetChangeLogContentTable(string changeLogKey) => new DbTable(changeLogKey + "_Content", "Id", "Content");

        public async Task CreateChangeLogTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (var command = ((DatabaseTransaction)transaction).CreateCommand(
                "CREATE TABLE " + DatabaseTransaction.Quote(changeLogKey) + " (\"Sequence\" INTEGER NOT NULL, \"ContentId\" INTEGER NOT NULL);" +
                "CREATE TABLE " + DatabaseTransaction.Quote(GetChangeLogContentTable(changeLogKey).Name) + " (\"Id\" INTEGER PRIMARY KEY, \"Content\" BLOB NOT NULL)"))
            {
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
