using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The integration's sign-in data. Nothing here reads it: its fields are carried over as stored.
    /// </summary>
    public class FreshBooksOAuthCredentials
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
