/*
 * Runs the migrate command against the sample source and reads tag-source tables back from the
 * target database as documents keyed by their integer id. The first test maps each instance's
 * ServiceProviderId to its new id. Through that map it checks icon hashes, visibility and
 * settings, and that the combination lists are saved under the same new ids. The second test adds
 * a server instance whose settings name another app, plus its cache document, and checks that
 * neither leads to a migrated instance or combination list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClientMigrator.Tests
{
    public class TagSourcesTests
    {
        [Fact]
        public void MigrateSavesTagSourcesUnderNewIdsWithTheirCombinationLists()
        {
            var folder = TestSupport.CreateSampleSource();

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.True(exitCode == 0, output);
            var instances = ReadDocuments(folder, "TagSourceInstanceDocument");
            // ToDictionary throws on a repeated ServiceProviderId, so each provider must appear
            // once among the migrated instances.
            var idOf = instances.ToDictionary(x => (string)x.Value["ServiceProviderId"], x => x.Key);
            Assert.Equal(new[] { "9RO5T", "9RO5T\"", "TagFile" }, idOf.Keys.OrderBy(x => x));
            // Ids are assigned anew by the migration, and none may reach 11.
            Assert.DoesNotContain(idOf.Values, id => id >= 11);
            // Both lists follow the same sorted provider order as the keys above, so each position
            // lines up with one provider.
            Assert.Equal(new[] { "a1", "b2", "c3" }, idOf.Keys.OrderBy(x => x).Select(x => (string)instances[idOf[x]]["IconHash"]));
            Assert.Equal(new[] { true, true, false }, idOf.Keys.OrderBy(x => x).Select(x => (bool)instances[idOf[x]]["IsVisible"]));
            // A cast of a JSON null gives a null string, so this tells an empty ServerId apart
            // from a missing one.
            Assert.Equal("", (string)instances[idOf["9RO5T"]]["Settings"]["ServerId"]);
            var invoicing = instances[idOf["9RO5T\""]]["Settings"];
            Assert.Equal("t-1", (string)invoicing["FreshBooksOAuthCredentials"]["AccessToken"]);
            Assert.Equal("1709251200_7", (string)invoicing["Documents"].Single()["Index"]);
            Assert.Equal("tags.csv", (string)instances[idOf["TagFile"]]["Settings"]["Path"]);

            var lists = ReadDocuments(folder, "TagCombinationLists");
            // Only the first provider and the tag file get a combination list, keyed by their
            // instance's new id; the quote-suffixed provider gets none.
            Assert.Equal(new[] { idOf["9RO5T"], idOf["TagFile"] }.OrderBy(x => x), lists.Keys.OrderBy(x => x));
            Assert.Equal("Client A", (string)lists[idOf["9RO5T"]]["TagCombinations"].Single()["Tags"][0]);
            Assert.Equal(2, lists[idOf["TagFile"]]["TagCombinations"].Count());
            // ToUniversalTime makes the check independent of the DateTime kind the JSON parser
            // gives the value.
            Assert.Equal(new DateTime(2024, 3, 2, 9, 30, 0), ((DateTime)lists[idOf["TagFile"]]["CreatedUtc"]).ToUniversalTime());
        }

        [Fact]
        public void ServerTagsOfAnotherAppAreLeftOutWithTheirCache()
        {
            // The added instance uses the same provider as the first sample instance but names
            // another app in its settings, and it has a cache document of its own.
            var folder = TestSupport.CreateSampleSource(@"
INSERT INTO TagSourceInstance (Id, TagSourceId) VALUES (14, 1);
INSERT INTO TagSourceInstanceDocument (Id, Data) VALUES (14, '{""Id"":14,""TagSourceProvider"":""9RO5T"",""IconHash"":""d4"",""Settings"":{""appId"":""other-app""}}');
INSERT INTO TagSourceInstanceCacheDocument (Id, Data) VALUES (14, '{""TagSourceInstanceId"":14,""TagItems"":[{""TagBrush"":[""Other""]}]}');");

            var (exitCode, output) = TestSupport.Run(TestSupport.MigrateArguments(folder));

            Assert.True(exitCode == 0, output);
            var instances = ReadDocuments(folder, "TagSourceInstanceDocument");
            // Only the three sample instances remain; the new one is dropped.
            Assert.Equal(3, instances.Count);
            Assert.DoesNotContain(instances.Values, x => (string)x["IconHash"] == "d4");
            // Its cache adds no combination list either, so the count stays at the sample's two.
            Assert.Equal(2, ReadDocuments(folder, "TagCombinationLists").Count);
        }

        /// <summary>
        /// Reads every row of a target table as id and parsed document; Add throws if an id
        /// repeats.
        /// </summary>
        private static Dictionary<int, JObject> ReadDocuments(string folder, string table)
        {
            var documents = new Dictionary<int, JObject>();
            using (var connection = new SqliteConnection($"Data Source={TestSupport.TargetDatabasePath(folder)};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = $"SELECT Id, Document FROM \"{table}\"";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    documents.Add(reader.GetInt32(0), JObject.Parse(reader.GetString(1)));
            }
            return documents;
        }
    }
}
