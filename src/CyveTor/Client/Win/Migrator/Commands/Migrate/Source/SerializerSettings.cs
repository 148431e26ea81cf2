using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The one set of Json.NET settings that the source's stored JSON documents are read with.
    /// </summary>
    public static class SerializerSettings
    {
        public static readonly JsonSerializerSettings Default = new JsonSerializerSettings();
    }
}
