// Stand-in for the outside storage library's SQLite document database (Shared.Storage.Sqlite.DocumentDb), in the target file of the DatabaseConnectionString app setting.
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.AppSettings;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider databaseProvider;
        private readonly GlobalAppSettings globalAppSettings;

        public SqliteDocumentDatabaseProvider(ISqliteDatabaseProvider databaseProvider, GlobalAppSettings globalAppSettings)
        {
            this.databaseProvider = databaseProvider;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>The setting is read on each call, so the target saved by the configuration step is used.</summary>
        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken) =>
            databaseProvider.BeginTransactionAsync(globalAppSettings.GetCurrentSettings().Value(x => x.DatabaseConnectionString), cancellationToken);
    }

    public class SqliteDocumentDatabase : SqlDocumentDatabase
    {
        private readonly SqliteDocumentDatabaseProvider provider;
        private readonly SqliteSequence sequence;

        public SqliteDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            this.provider = provider;
            this.sequence = sequence;
        }

        protected override Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken) =>
            provider.BeginTransactionAsync(cancellationToken);

        protected override Task<int> NextValueAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken) =>
            sequence.NextAsync((DatabaseTransaction)transaction, name, cancellationToken);
    }
}
