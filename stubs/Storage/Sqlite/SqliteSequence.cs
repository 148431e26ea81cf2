// Stand-in for the outside storage library's named sequences (Shared.Storage.Sqlite.Sequences), in the "_Sequences" table.
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.Sequences
{
    public class SqliteSequence
    {
        /// <summary>Returns the next value of the named sequence, starting at 1.</summary>
        public async Task<int> NextAsync(DatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            using (var command = transaction.CreateCommand(
                "INSERT INTO \"_Sequences\" (Name, Value) VALUES (@name, 1) ON CONFLICT(Name) DO UPDATE SET Value = Value + 1 RETURNING Value",
                DbQueryParameter.Create("name", name)))
            {
                return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
            }
        }
    }
}
