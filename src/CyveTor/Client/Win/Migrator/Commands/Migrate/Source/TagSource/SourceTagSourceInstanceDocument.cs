using System.Dynamic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// A tag source instance as the source database stores it. Settings is a view of the JSON held
    /// in DocumentData, so a migration step that replaces Settings changes the data carried over.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        public int Id { get; set; }

        public string TagSourceProvider { get; set; }

        public bool IsVisible { get; set; }

        public bool IsDeleted { get; set; }

        public string IconHash { get; set; }

        public string DocumentData { get; set; }

        public ExpandoObject Settings
        {
            get => JsonConvert.DeserializeObject<ExpandoObject>(DocumentData ?? string.Empty);
            set => DocumentData = JsonConvert.SerializeObject(value);
        }

        public SourceTagSourceInstanceDocument()
        {
        }

        public SourceTagSourceInstanceDocument(string sourceName, string sourcePath, string tagName)
        {
        }
    }
}
