/*
 * Builds a sample source, optionally altered by SQL, runs the migrate command on it, then reads
 * the single DynamicSettings document from the target and checks what was carried into its Values
 * object. Each test makes its own source folder and target, so the tests share no state.
 */
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClientMigrator.Tests
{
    public class SettingsTests
    {
        /// <summary>The values of the one settings record that `migrate` leaves, after the change to the sample source.</summary>
        private static JObject MigratedSettings(string change = null)
        {
            var folder = TestSupport.CreateSampleSource(change);
            // The program's output is the assertion message, so a failed migration shows why.
            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));
            Assert.True(exitCode == 0, output);
            // Pooling=False makes disposing the connection close the target file instead of
            // keeping it in the pool.
            using (var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT Document FROM DynamicSettings";
                using var reader = command.ExecuteReader();
                // This Read and the one after it together require exactly one settings row.
                Assert.True(reader.Read());
                // DateParseHandling.None keeps date-like strings as text, so the timestamp check
                // below compares the exact stored string "2024-03-01T08:00:00Z" and not a
                // reformatted DateTime.
                var settings = JsonConvert.DeserializeObject<JObject>(reader.GetString(0), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                Assert.False(reader.Read());
                // The cast fails if the document has no Values object.
                return (JObject)settings["Values"];
            }
        }

        [Fact]
        public void SettingsRecordHoldsPomodoroStatusServerSettingsShortcutsAndPinnedTags()
        {
            var values = MigratedSettings();

            Assert.Equal(2, (int)values["lastpomodorostatus"]);
            Assert.Equal("2024-03-01T08:00:00Z", (string)values["LastAutoTagsUpdate"]["Settings"]);
            // Each SettingsDto entry is rendered as "Key=Settings", so one array comparison checks
            // both order and content.
            Assert.Equal(new[] { "week.firstday=Monday" }, values["SettingsDto"].Select(x => $"{x["Key"]}={x["Settings"]}"));
            // The "36343" entry is checked by the Name of each item in order.
            Assert.Equal(new[] { "Design", "Break" }, values["36343"].Select(x => (string)x["Name"]));
            Assert.Equal(new[] { "Client A, Design", "Internal" }, values["36307"].Select(x => (string)x["TagParts"]));
        }

        [Fact]
        public void ZeroPomodoroStatusAndNoShortcutsAreLeftOutButNoPinnedTagsAreWritten()
        {
            // Sets every persisted_setting value to '0', removes all TagShortcuts rows and empties
            // the pinned tag list.
            var values = MigratedSettings(
                "UPDATE persisted_setting SET Value = '0'; DELETE FROM TagShortcuts; UPDATE _PinnedTags SET SerializedTags = '{\"Tags\":[]}';");

            // Property returns null when the key is absent, so these two lines prove that the zero
            // status and the missing shortcuts leave no property at all.
            Assert.Null(values.Property("lastpomodorostatus"));
            Assert.Null(values.Property("36343"));
            // Assert.Empty throws on a missing token, so this proves the "36307" entry is still
            // written, as an empty array.
            Assert.Empty(values["36307"]);
        }
    }
}
