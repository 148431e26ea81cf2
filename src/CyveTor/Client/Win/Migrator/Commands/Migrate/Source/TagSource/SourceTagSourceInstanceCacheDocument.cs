using System;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// The tag combinations a tag source instance last delivered, as the source database caches them.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        public int TagSourceInstanceId { get; set; }

        public SourceTagSourceCacheItem[] TagItems { get; set; }

        public DateTime TimeCreatedUtc { get; set; }

        public SourceTagSourceInstanceCacheDocument()
        {
        }

        public SourceTagSourceInstanceCacheDocument(string sourceName, string sourcePath, string jsonDocument)
        {
            JsonConvert.PopulateObject(jsonDocument, this);
        }
    }

    public class SourceTagSourceCacheItem
    {
        public string[] TagBrush { get; set; }

        public string TagName { get; set; }
    }
}
