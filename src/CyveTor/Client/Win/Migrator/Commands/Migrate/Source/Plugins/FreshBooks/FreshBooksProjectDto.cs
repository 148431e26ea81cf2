using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// A project of the integration. Nothing here reads it: its fields are carried over as stored.
    /// </summary>
    public class FreshBooksProjectDto
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
