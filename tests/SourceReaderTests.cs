using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ClientMigrator.Tests
{
    public class SourceReaderTests
    {
        [Fact]
        public void ReadersRunTheirSqlServerCompactDialectOnTheSourceFile()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("reader-").FullName, TestSupport.SourceFileName);
            using (var connection = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = @"
create table Sequences (Name nvarchar(100), Value int);
insert into Sequences values ('Activities', 7), ('Groups', 3);
create table [Groups] (GroupId int, FolderId int, FolderKey nvarchar(100));
insert into [Groups] values (1, null, 'a'), (2, 5, 'b'), (3, 5, 'c');";
                command.ExecuteNonQuery();
            }
            var reader = new SourceDatabaseReader(path, null);

            // `select top 1 … where Name = @Name`, the name given without its prefix
            Assert.Equal(3, reader.GetSequenceValue("Groups", CancellationToken.None));
            Assert.Null(reader.GetSequenceValue("Missing", CancellationToken.None));
            // `[Groups] … in (:FolderKey0, :FolderKey1)`
            var groups = reader.GetGroups(new[] { "a", "c" }, CancellationToken.None).ToArray();
            Assert.Equal(new[] { 1, 3 }, groups.Select(x => x.Id).OrderBy(x => x));
            Assert.Null(groups.Single(x => x.Id == 1).FolderId);
        }
    }
}
