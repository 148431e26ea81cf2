// Stand-in for the outside storage library's database transactions (Shared.Storage.Databases), over System.Data.Common;
// it accepts SQL Server's `UPDATE alias SET … FROM table alias WHERE …` form, which it runs in SQLite's form.
using System;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    public interface IDatabaseTransaction : IDisposable
    {
        Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);
        Task<int> QueryAsync(string commandText, DbQueryParameter parameter1, DbQueryParameter parameter2, CancellationToken cancellationToken);
        Task CommitAsync(CancellationToken cancellationToken);
    }

    public class DbTable
    {
        public string Name { get; }
        public string[] Columns { get; }

        public DbTable(string name, params string[] columns)
        {
            Name = name;
            Columns = columns;
        }
    }

    public class DbRow
    {
        public object[] Values { get; }

        public DbRow(params object[] values)
        {
            Values = values;
        }
    }

    public class DbQueryParameter
    {
        public string Name { get; }
        public object Value { get; }

        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public static DbQueryParameter Create(string name, object value) => new DbQueryParameter(name, value);
    }

    /// <summary>A transaction that owns its open connection; disposing it without commit rolls back.</summary>
    public class DatabaseTransaction : IDatabaseTransaction
    {
        public DbConnection Connection { get; }
        public DbTransaction Transaction { get; }

        public DatabaseTransaction(DbConnection connection, DbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        private static readonly Regex UpdateFromAlias = new Regex(
            @"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(""[^""]+""|\w+)\s+\1\s+(WHERE\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static string Quote(string identifier) => "\"" + identifier?.Replace("\"", "\"\"") + "\"";

        public DbCommand CreateCommand(string commandText, params DbQueryParameter[] parameters)
        {
            var command = Connection.CreateCommand();
            command.Transaction = Transaction;
            command.CommandText = UpdateFromAlias.Replace(commandText, "UPDATE $3 AS $1 SET $2 $4");
            foreach (var parameter in parameters)
            {
                var dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Name.StartsWith("@") ? parameter.Name : "@" + parameter.Name;
                dbParameter.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
        }

        public async Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            foreach (var row in rows)
            {
                var columns = table.Columns.Length == 0 ? "" : " (" + string.Join(", ", table.Columns.Select(Quote)) + ")";
                var values = string.Join(", ", row.Values.Select((_, i) => "@p" + i));
                using (var command = CreateCommand("INSERT INTO " + Quote(table.Name) + columns + " VALUES (" + values + ")",
                    row.Values.Select((v, i) => DbQueryParameter.Create("p" + i, v)).ToArray()))
                {
                    await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public async Task<int> QueryAsync(string commandText, DbQueryParameter parameter1, DbQueryParameter parameter2, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(commandText, parameter1, parameter2))
            {
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public Task CommitAsync(CancellationToken cancellationToken) => Transaction.CommitAsync(cancellationToken);

        public void Dispose()
        {
            Transaction.Dispose();
            Connection.Dispose();
        }
    }
}
