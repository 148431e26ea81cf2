using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Xunit;

namespace ClientMigrator.Tests
{
    public class ChangeLogStorageTests
    {
        [Fact]
        public async Task StampingTheCounterAgainOverwritesItsValue()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("migrator-").FullName, "Core.db");
            var database = new SqliteSqlDatabaseProvider(new SqliteDatabaseProvider()).GetDatabase("Data Source=" + path + ";Pooling=False");
            var documentDatabase = new SqliteDocumentDatabase(null, new SqliteSequence());
            var targetCoreDatabase = new TargetCoreDatabase(documentDatabase, new SqlTimelineDatabaseProvider(documentDatabase));

            using (var transaction = (DatabaseTransaction)await database.BeginTransactionAsync(default))
            {
                await targetCoreDatabase.UpdateCounterAsync(transaction, "log", 2, default);
                await targetCoreDatabase.UpdateCounterAsync(transaction, "log", 5, default);

                var values = new List<long>();
                using (var command = transaction.CreateCommand("SELECT Value FROM \"_Sequences\" WHERE Name = @name", DbQueryParameter.Create("name", "log")))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (reader.Read())
                        values.Add(reader.GetInt64(0));
                }
                Assert.Equal(new long[] { 5 }, values);
            }
        }
    }
}
