/*
 * Migrates the sample source once per test class and checks the timelines and change logs written
 * to the target database. MigratedTimelines is shared through xUnit's class fixture and runs the
 * command. On success it loads the view timeline documents and then handles each change log
 * document. It deserializes the binary rows of the log's content table into changes, reads its
 * counter from _Sequences and reads its entity-key index rows. TimelinesTests only reads these
 * collections, so every test there sees the same single migration. MissingDocumentFolderTests runs
 * its own migration on a source with a folder row deleted and expects the run to fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines.ChangeLogs;
using Xunit;

namespace ClientMigrator.Tests
{
    /// <summary>The sample source, migrated once for the tests that read its timelines.</summary>
    public class MigratedTimelines
    {
        /// <summary>
        /// On a failed run the constructor returns early, leaving ViewTimelines null and the
        /// dictionaries empty. Each test therefore asserts the exit code first, so it fails with
        /// the tool's output rather than a null reference.
        /// </summary>
        public MigratedTimelines()
        {
            var folder = TestSupport.CreateSampleSource();
            (ExitCode, Output) = TestSupport.Run(TestSupport.MigrateArguments(folder));
            if (ExitCode != 0)
                return;
            using var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False");
            connection.Open();
            ViewTimelines = Documents(connection, "ViewTimeline");
            // Each ChangeLogDto document wraps the log under ChangeLog. Its Name names the content
            // table, the sequence row and the index entries, and its SchemaName is the dictionary
            // key.
            foreach (var changeLog in Documents(connection, "ChangeLogDto").Select(x => x["ChangeLog"]))
            {
                var name = (string)changeLog["Name"];
                // Content rows are read in Id order and each deserializes to several changes.
                // Concatenating them in that order gives the change list, while the number of rows
                // is kept separately for the counter check.
                var contents = Query(connection, $"select Content from \"{name}_Content\" order by Id").Select(x => ChangeSerializer.Deserialize((byte[])x)).ToArray();
                // Single requires exactly one _Sequences row per log; Convert.ToInt32 is needed
                // because SQLite returns integers as long.
                ChangeLogs[(string)changeLog["SchemaName"]] = (changeLog, contents.SelectMany(x => x).ToArray(), contents.Length,
                    Convert.ToInt32(Query(connection, $"select Value from _Sequences where Name = '{name}'").Single()));
                // The SQL concatenation builds the same "EntityType:EntityId:Key" text the
                // assertions compare, in Sequence order.
                EntityKeys[(string)changeLog["SchemaName"]] = Query(connection,
                    $"select EntityType || ':' || EntityId || ':' || Key from _EntityKeyIndex where ChangeLog = '{name}' order by Sequence").Cast<string>().ToArray();
            }
        }

        public int ExitCode { get; }

        public string Output { get; }

        public JObject[] ViewTimelines { get; }

        /// <summary>Each change log by its schema: the log, its changes, its content rows and its counter.</summary>
        public Dictionary<string, (JToken ChangeLog, ChangeDto[] Changes, int Rows, int Counter)> ChangeLogs { get; } = new();

        /// <summary>The entity-key index of each change log by its schema, as "EntityType:EntityId:Key".</summary>
        public Dictionary<string, string[]> EntityKeys { get; } = new();

        /// <summary>
        /// Single throws if no Activity or several Activities share the name, so activity names
        /// must be unique within each log.
        /// </summary>
        public ChangeDto Activity(string schema, string name) => ChangeLogs[schema].Changes.Single(x => x.EntityType == "Activity" && (string)x.Values["Name"] == name);

        private static JObject[] Documents(SqliteConnection connection, string table) =>
            Query(connection, $"select Document from \"{table}\"").Select(x => JObject.Parse((string)x)).ToArray();

        /// <summary>
        /// Returns the first column of every row as a boxed value, with integers as long and blobs
        /// as byte arrays, which is why callers cast or use Convert.
        /// </summary>
        private static List<object> Query(SqliteConnection connection, string sql)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var values = new List<object>();
            while (reader.Read())
                values.Add(reader.GetValue(0));
            return values;
        }
    }

    /// <summary>
    /// xUnit creates one MigratedTimelines for this class and hands the same instance to every
    /// test.
    /// </summary>
    public class TimelinesTests : IClassFixture<MigratedTimelines>
    {
        private readonly MigratedTimelines migrated;

        public TimelinesTests(MigratedTimelines migrated)
        {
            this.migrated = migrated;
        }

        [Fact]
        public void MigrateWritesEveryTimelineWithItsChangeLog()
        {
            Assert.True(migrated.ExitCode == 0, migrated.Output);

            // The plugin timeline takes its key and properties from its text data.
            Assert.Equal(new[] { "Applications", "ComputerUsage", "Documents", "team@example.com" },
                migrated.ViewTimelines.Select(x => (string)x["TimelineKey"]).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal("Office", (string)migrated.ViewTimelines.Single(x => (string)x["SourceType"] == "google_calendar")["Properties"]["location"]);

            // Expected entity counts per schema, as sorted EntityType:count pairs in the same form
            // the loop builds from the changes.
            var entities = new Dictionary<string, string>
            {
                { "Applications", "Activity:4 Folder:1 Group:3 GroupList:1" },
                { "ComputerUsage", "Activity:2 Folder:1 Group:4" },
                { "Documents", "Activity:2 Folder:3 Group:2" },
                { "ClassicTimelineAndTag", "Activity:1 Group:1" },
            };
            // Equal key sets mean every change log has an expected entry and none is extra.
            Assert.Equal(entities.Keys.OrderBy(x => x), migrated.ChangeLogs.Keys.OrderBy(x => x));
            foreach (var (schema, (changeLog, changes, rows, counter)) in migrated.ChangeLogs)
            {
                Assert.Equal(entities[schema], string.Join(" ", changes.GroupBy(x => x.EntityType).OrderBy(x => x.Key).Select(x => x.Key + ":" + x.Count())));
                // Sequences must run 1 to n with no gap, and the log's first and last sequence
                // must bound that range.
                Assert.Equal(Enumerable.Range(1, changes.Length), changes.Select(x => x.Sequence));
                Assert.Equal(1, (int)changeLog["FirstSequence"]["Value"]);
                Assert.Equal(changes.Length, (int)changeLog["LastSequence"]["Value"]);
                // The counter matches the number of content rows, not the number of changes, since
                // one row holds several changes.
                Assert.Equal(rows, counter);
                // Activities get no entity key, so the index holds one entry per non-activity
                // change.
                Assert.Equal(changes.Count(x => x.EntityType != "Activity"), migrated.EntityKeys[schema].Length);
            }
            // Entries appear in sequence order; the GroupList key is its member group ids, here
            // groups 4 and 5.
            Assert.Equal(new[] { "Folder:1:\"projects\"", "Group:2:\"terminal\"", "Group:4:\"editor\"", "Group:5:\"browser\"", "GroupList:6:[4,5]" },
                migrated.EntityKeys["Applications"]);
            var mainCs = migrated.Activity("Applications", "main.cs").Values;
            Assert.Equal("main.cs - Editor", (string)mainCs["Title"]);
            // Both times are compared as UTC so the check does not depend on the kind a
            // deserialized value carries.
            Assert.Equal(new[] { new DateTime(2024, 3, 4, 9, 0, 0), new DateTime(2024, 3, 4, 9, 30, 0) },
                new[] { mainCs["StartTime"], mainCs["EndTime"] }.Select(x => ((DateTime)x).ToUniversalTime()));

            // A group points at its folder's migrated id (Websites: source 2, migrated 1).
            var documents = migrated.ChangeLogs["Documents"].Changes;
            // Convert.ToInt32 is used on both sides of the comparison because a stored id may come
            // back as a long rather than an int.
            Assert.Equal(documents.Single(x => x.EntityType == "Folder" && (string)x.Values["Name"] == "Websites").EntityId,
                Convert.ToInt32(documents.Single(x => x.EntityType == "Group" && (string)x.Values["Key"] == "example.com").Values["FolderId"]));
        }

        [Fact]
        public void ChangeLogsFollowTheEntityRules()
        {
            Assert.True(migrated.ExitCode == 0, migrated.Output);
            var applications = migrated.ChangeLogs["Applications"].Changes;

            // Two group lists of the same groups become one entity; the activity of a missing group is dropped.
            var groupList = applications.Single(x => x.EntityType == "GroupList");
            // Both activities must resolve to the one list's id, so references into the merged
            // list are remapped.
            Assert.Equal(groupList.EntityId, Convert.ToInt32(migrated.Activity("Applications", "docs").Values["GroupListId"]));
            Assert.Equal(groupList.EntityId, Convert.ToInt32(migrated.Activity("Applications", "review").Values["GroupListId"]));
            Assert.DoesNotContain(applications, x => x.EntityType == "Activity" && (string)x.Values["Name"] == "lost");

            // The computer-usage groups follow a fixed order, whatever the source's.
            Assert.Equal(new[] { ComputerUsageKeys.Active, ComputerUsageKeys.Away, ComputerUsageKeys.SessionLocked, ComputerUsageKeys.PowerOff }.Select(ComputerUsageKeys.GetKeyHashFromKey),
                migrated.ChangeLogs["ComputerUsage"].Changes.Where(x => x.EntityType == "Group").Select(x => (string)x.Values["Key"]));

            // A related activity of another timeline is given by its migrated id.
            Assert.Equal(migrated.Activity("Applications", "main.cs").EntityId, Convert.ToInt32(migrated.Activity("Documents", "example.com").Values["RelatedActivityId"]));
        }
    }

    /// <summary>
    /// Runs a migration of its own, outside the shared fixture, because it needs a source with a
    /// folder row deleted.
    /// </summary>
    public class MissingDocumentFolderTests
    {

        [Fact]
        public void MigrateFailsOnAMissingDocumentFolder()
        {
            var folder = TestSupport.CreateSampleSource("delete from Folders where Name = 'Files'");

            // Record.Exception yields null if Run does not throw. The ?. then passes null, so
            // Contains fails as an assertion instead of throwing a NullReferenceException.
            var error = Record.Exception(() => TestSupport.Run(TestSupport.MigrateArguments(folder)));

            Assert.Contains("Missing document folders File.", error?.ToString());
        }
    }
}
