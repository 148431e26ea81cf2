// Stand-in for the outside storage library's SQLite access (Shared.Storage.Sqlite), over Microsoft.Data.Sqlite.
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string databasePath, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string databasePath, string password, bool createIfMissing)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = createIfMissing ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite
            };
            if (!string.IsNullOrEmpty(password))
            {
                builder.Password = password;
            }
            return builder.ConnectionString;
        }
    }

    public interface ISqliteDatabaseProvider
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(string connectionString, CancellationToken cancellationToken);
    }

    /// <summary>Opens the SQLite file of a connection string, with the storage's own sequence table in place.</summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        public async Task<IDatabaseTransaction> BeginTransactionAsync(string connectionString, CancellationToken cancellationToken)
        {
            var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS \"_Sequences\" (Name TEXT PRIMARY KEY, Value INTEGER NOT NULL)";
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            var transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            return new DatabaseTransaction(connection, transaction);
        }
    }

    public class SqliteSqlDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider databaseProvider;

        public SqliteSqlDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            this.databaseProvider = databaseProvider;
        }

        public ISqlDatabase GetDatabase(string connectionString) => new SqliteSqlDatabase(databaseProvider, connectionString);
    }

    public class SqliteSqlDatabase : ISqlDatabase
    {
        private readonly ISqliteDatabaseProvider databaseProvider;
        private readonly string connectionString;

        public SqliteSqlDatabase(ISqliteDatabaseProvider databaseProvider, string connectionString)
        {
            this.databaseProvider = databaseProvider;
            this.connectionString = connectionString;
        }

        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken) =>
            databaseProvider.BeginTransactionAsync(connectionString, cancellationToken);
    }
}
