/*
 * One fixture runs migrate twice, once on the unchanged sample and once on an altered one. The
 * tests then read documents from each target to check that timesheets, recent searches, active
 * tags and QuickBooks settings are carried over. They also check that data tied to a left-out
 * timeline, or to source rows that were removed, is dropped. xUnit builds the class fixture once
 * and shares it with every test in SmallStepsTests, so both migrations run before the first test
 * and the tests only read.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClientMigrator.Tests
{
    /// <summary>
    /// Migrates the sample source once as it is, and once without the last stopwatch tag and the
    /// QuickBooks export settings, with a server timeline that the timeline step leaves out (its
    /// parent is unknown) and a timesheet and recent searches on it.
    /// </summary>
    public class SmallStepsFixture
    {
        /// <summary>
        /// The property initialisers run when the fixture is built; each holds the folder of one
        /// migrated sample.
        /// </summary>
        public string Full { get; } = Migrate();
        /// <summary>
        /// Besides the two removals, this inserts timeline 5. It copies timesheet 2 as timesheet 3
        /// with its TimelinesKey rewritten from 2 to 5, and prepends a "5":["server"] entry before
        /// the "2" key of the search JSON.
        /// </summary>
        public string Partial { get; } = Migrate(
            "DELETE FROM _LastStopwatchTag; UPDATE Settings SET QuickBooksExportJson = NULL;" +
            "INSERT INTO Timelines VALUES (5, 'Server', 'Server', 5, 'ClassicTimelineAndTag', 'timeline', '9/team/x', 60, NULL);" +
            "INSERT INTO Timesheets SELECT 3, replace(RecordXml, '\"TimelinesKey\":2', '\"TimelinesKey\":5') FROM Timesheets WHERE Id = 2;" +
            "UPDATE Settings SET SearchJson = replace(SearchJson, '\"2\":', '\"5\":[\"server\"],\"2\":');");

        /// <summary>
        /// Returns the folder, not the target path; callers find the target through
        /// TestSupport.TargetDatabasePath.
        /// </summary>
        private static string Migrate(string change = null)
        {
            var folder = TestSupport.CreateSampleSource(change);
            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));
            Assert.True(exitCode == 0, output);
            return folder;
        }

        /// <summary>The documents of a collection in the target, in id order; none when it was never written.</summary>
        public static JObject[] Documents(string folder, string collection)
        {
            // Pooling=False lets the file close as soon as the connection is disposed.
            using var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            // Checks sqlite_master first, so a collection whose table was never created yields an
            // empty array instead of a "no such table" error.
            command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name";
            command.Parameters.AddWithValue("@name", collection);
            // SQLite returns count(*) as a 64-bit integer, hence the cast to long.
            if ((long)command.ExecuteScalar() == 0)
                return new JObject[0];
            // SQLite cannot bind a table name as a parameter, so the name is quoted into the text.
            // Ordering by Id makes the indexes used in the tests stable.
            command.CommandText = $"SELECT Document FROM \"{collection}\" ORDER BY Id";
            using var reader = command.ExecuteReader();
            var documents = new List<JObject>();
            while (reader.Read())
                documents.Add(JObject.Parse(reader.GetString(0)));
            return documents.ToArray();
        }
    }

    public class SmallStepsTests : IClassFixture<SmallStepsFixture>
    {
        private readonly SmallStepsFixture fixture;

        public SmallStepsTests(SmallStepsFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TimesheetsAreCarriedOntoTheMigratedTimelines()
        {
            var timesheets = SmallStepsFixture.Documents(fixture.Full, "Timesheet");

            // Source timelines 1 and 2 are migrated under the keys "Applications" and "Documents".
            Assert.Equal(2, timesheets.Length);
            Assert.Equal("Applications", (string)timesheets[0]["TimelineKey"]);
            Assert.Equal("Documents", (string)timesheets[1]["TimelineKey"]);
            // Index 0 is the Applications timesheet and index 1 the Documents one, following the
            // Id order that Documents returns.
            Assert.Equal(new[] { "projects", "clients" }, timesheets.Select(x => (string)x["GroupFolderKey"]));
            Assert.Equal("7d6c5b4a-3f2e-4d1c-9b0a-8f7e6d5c4b3a", (string)timesheets[1]["GroupListGuid"]);
            Assert.Equal(new[] { 0, 2 }, timesheets[0]["ColumnTypes"].ToObject<int[]>());
            Assert.True((bool)timesheets[1]["HideZeroResultColumns"]);
            Assert.Equal(13, (int)timesheets[1]["DateRangeType"]);
            Assert.Equal(10, (int)timesheets[1]["DateRangeTo"]);
            Assert.Equal(15, (int)timesheets[0]["RoundingPrecision"]);
            Assert.Equal(1, (int)timesheets[0]["RoundingOption"]);
            Assert.True((bool)timesheets[0]["NeverRoundToZero"]);
        }

        [Fact]
        public void TimesheetsAndSearchesOfALeftOutTimelineAreLeftOut()
        {
            // Timesheet 3 points at timeline 5, which is left out, so only the two timesheets of
            // the migrated timelines remain in the altered run.
            Assert.Equal(new[] { "Applications", "Documents" }, SmallStepsFixture.Documents(fixture.Partial, "Timesheet").Select(x => (string)x["TimelineKey"]));
            var searches = (JObject)SmallStepsFixture.Documents(fixture.Partial, "RecentSearches").Single()["TimelineSearches"];
            // JObject keeps property order, so this also checks that the "5" search entry was
            // dropped and the remaining keys keep their order.
            Assert.Equal(new[] { "Applications", "Documents" }, searches.Properties().Select(x => x.Name));
        }

        [Fact]
        public void ActiveTagsAreCarriedAndAnAbsentOneSkipsOnlyItself()
        {
            // These documents must come out the same in both runs, showing that deleting the
            // stopwatch tag and the QuickBooks JSON does not disturb these steps.
            foreach (var folder in new[] { fixture.Full, fixture.Partial })
            {
                var controller = SmallStepsFixture.Documents(folder, "LastActiveTagController").Single();
                Assert.Equal(new[] { "Client A", "Design" }, controller["Tags"].ToObject<string[]>());
                Assert.Equal("mockups", (string)controller["Notes"]);
                var durations = SmallStepsFixture.Documents(folder, "LastTimerDurations").Single()["DurationList"];
                Assert.Equal(new[] { "Short", "Focus" }, durations.Select(x => (string)x["Key"]));
                // The duration is stored as text in hh:mm:ss form, here 50 minutes.
                Assert.Equal("00:50:00", (string)durations[1]["Value"]);
                var pomodoro = SmallStepsFixture.Documents(folder, "LastPomodoroTag").Single();
                Assert.Equal(new[] { "Client B", "Coding" }, pomodoro["WorkTag"]["Tags"].ToObject<string[]>());
                Assert.Equal("sprint", (string)pomodoro["WorkTag"]["Notes"]);
                Assert.Equal(new[] { "Break" }, pomodoro["BreakTag"]["Tags"].ToObject<string[]>());
                Assert.Equal("coffee", (string)pomodoro["BreakTag"]["Notes"]);
            }

            var stopwatch = SmallStepsFixture.Documents(fixture.Full, "LastStopwatchTag").Single();
            Assert.Equal(new[] { "Internal" }, stopwatch["Tags"].ToObject<string[]>());
            Assert.Equal("planning", (string)stopwatch["Notes"]);
            // The altered source has no stopwatch tag row, so no document is written; an unwritten
            // table and an empty one both give an empty array here.
            Assert.Empty(SmallStepsFixture.Documents(fixture.Partial, "LastStopwatchTag"));
        }

        [Fact]
        public void RecentSearchesAreKeyedByTheMigratedTimelines()
        {
            var searches = (JObject)SmallStepsFixture.Documents(fixture.Full, "RecentSearches").Single()["TimelineSearches"];

            Assert.Equal(new[] { "invoice", "report" }, searches["Applications"].ToObject<string[]>());
            Assert.Equal(new[] { "standup" }, searches["Documents"].ToObject<string[]>());
            // The count of 2 rules out any extra key beyond the two migrated timelines.
            Assert.Equal(2, searches.Count);
        }

        [Fact]
        public void QuickBooksSettingsAreCarriedOnlyWhenTheSourceHoldsThem()
        {
            var settings = SmallStepsFixture.Documents(fixture.Full, "QuickBooksSettings").Single();

            Assert.Equal("qb-client", (string)settings["ClientId"]);
            Assert.Equal("qb-secret", (string)settings["ClientSecret"]);
            Assert.Equal("qb-access", (string)settings["AccessToken"]);
            Assert.Equal("qb-refresh", (string)settings["RefreshToken"]);
            Assert.Equal("4620816365", (string)settings["RealmId"]);
            Assert.Equal("Invoice", (string)settings["ExportMethod"]);
            Assert.Equal("Online", (string)settings["ExportDestination"]);
            Assert.Equal("INV-", (string)settings["InvoiceReferenceNumberPrefix"]);
            Assert.Equal("Design work", (string)settings["ItemNameMapping"]["Design"]);
            Assert.Equal("12", (string)settings["ItemAssociations"]["Design"]);
            Assert.Equal("84", (string)settings["AccountsReceivableAssociations"]["Client A"]);
            Assert.Equal("design", (string)settings["ItemTagWords"]["Design"]);
            // The altered source sets QuickBooksExportJson to NULL, and then no QuickBooksSettings
            // document is written at all.
            Assert.Empty(SmallStepsFixture.Documents(fixture.Partial, "QuickBooksSettings"));
        }
    }
}
