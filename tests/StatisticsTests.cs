/*
 * Migrates the sample source, changed beforehand by an optional SQL statement, and checks the
 * statistics group documents the target database holds afterwards. MigratedGroups runs the whole
 * path. It creates the source, runs the migrate command and requires exit code zero. It then
 * returns each group's key and parsed JSON in id order, so the tests pick groups and statistics by
 * position. The tests cover how grouped, top and plain statistics are carried over, which form
 * wins when a statistic has both, and that a top row naming an absent folder fails the run and
 * leaves no core database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClientMigrator.Tests
{
    public class StatisticsTests
    {
        [Fact]
        public void StatisticsGroupsAreMigratedWithTheirStatistics()
        {
            // A null change leaves the sample source as it is, so these values are the baseline
            // the other tests alter.
            var groups = MigratedGroups(null);

            Assert.Equal(new[] { "projects", "daily" }, groups.Select(x => x.Key));
            // Names keep their surrounding spaces, so the migration must not trim them.
            Assert.Equal(new[] { " Projects ", "Daily" }, groups.Select(x => (string)x.Document["Name"]));
            Assert.Equal(2, (int)groups[0].Document["StatisticsGroupType"]);
            Assert.Equal(3, (int)groups[0].Document["ChartType"]);
            var statistics = groups[0].Document["Statistics"];
            Assert.Equal(new[] { "Time per project", "Top folders" }, statistics.Select(x => (string)x["Name"]));
            Assert.Equal(new[] { "Applications/editor", "Applications/terminal" }, statistics[0]["GroupKeys"].Select(x => (string)x["Key"]));
            // ReportGroupType follows the order of GroupKeys, so the editor key maps to 1 and the
            // terminal key to 0.
            Assert.Equal(new[] { 1, 0 }, statistics[0]["GroupKeys"].Select(x => (int)x["ReportGroupType"]));
            Assert.Equal(new[] { "Applications/Projects" }, statistics[0]["FolderKeys"].ToObject<string[]>());
            Assert.Equal("Or", (string)statistics[0]["Operator"]);
            Assert.Equal(10, (int)statistics[1]["TopCount"]);
            Assert.Equal(60, (int)statistics[1]["TopType"]);
            Assert.Equal("Applications/Projects", (string)statistics[1]["FolderKey"]);
            // Single also checks that the second group holds exactly one statistic.
            var plain = groups[1].Document["Statistics"].Single();
            Assert.Equal("Total", (string)plain["StatisticsType"]);
            // A plain statistic must store its top and group fields as explicit JSON nulls,
            // because a missing property would make the indexer return null and reading Type would
            // throw.
            Assert.Equal(JTokenType.Null, plain["TopCount"].Type);
            Assert.Equal(JTokenType.Null, plain["GroupKeys"].Type);
        }

        [Fact]
        public void GroupedStatisticTakesPrecedenceOverItsTopRow()
        {
            // Adds a TopStatistics row to the grouped statistic; the grouped form must survive and
            // the top count stay null.
            var statistic = MigratedGroups("INSERT INTO TopStatistics VALUES (1, 1, 5, 30);")[0].Document["Statistics"][0];

            Assert.Equal("Or", (string)statistic["Operator"]);
            Assert.Equal(JTokenType.Null, statistic["TopCount"].Type);
        }

        [Fact]
        public void TopStatisticOfAMissingTimelineKeepsANullSchemaName()
        {
            // The second statistic is pointed at a timeline the source lacks, yet the run still
            // succeeds and keeps the top settings.
            var statistic = MigratedGroups("UPDATE [Statistics] SET TimelineId = 42 WHERE Id = 2;")[0].Document["Statistics"][1];

            Assert.Equal("Top folders", (string)statistic["Name"]);
            Assert.Equal(JTokenType.Null, statistic["SchemaName"].Type);
            Assert.Equal(10, (int)statistic["TopCount"]);
        }

        [Fact]
        public void TopStatisticOfAMissingFolderStopsTheMigration()
        {
            // Every top row is pointed at folder 99, which the sample source lacks.
            var folder = TestSupport.CreateSampleSource("UPDATE TopStatistics SET FolderId = 99;");

            // ThrowsAny accepts any derived exception type, so the message check below is what
            // narrows the failure.
            var error = Assert.ThrowsAny<Exception>(() => TestSupport.Run(TestSupport.MigrateArguments(folder)));

            // This is the text LINQ gives for Single or First on an empty sequence, so the folder
            // lookup must fail rather than skip the row.
            Assert.Contains("Sequence contains no elements", error.ToString());
            Assert.Empty(Directory.GetFiles(folder, "*Core.db"));
        }

        /// <summary>Migrates the sample source, changed by the SQL if any; the stored statistics groups with their keys, in id order.</summary>
        private static List<(string Key, JObject Document)> MigratedGroups(string change)
        {
            var folder = TestSupport.CreateSampleSource(change);
            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));
            // The tool's output is the failure message, so a failed run shows its log.
            Assert.True(exitCode == 0, output);
            // Pooling=False makes disposing the connection release the database file instead of
            // keeping a pooled handle open.
            using var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT Key, Document FROM StatisticsGroup ORDER BY Id";
            using var reader = command.ExecuteReader();
            var groups = new List<(string, JObject)>();
            while (reader.Read())
                groups.Add((reader.GetString(0), JObject.Parse(reader.GetString(1))));
            return groups;
        }
    }
}
