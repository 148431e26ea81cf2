// Stand-in for the outside storage library's document configuration (Shared.Storage.DocumentDb).
using System;

namespace Shared.Storage.DocumentDb
{
    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>() => new DocumentConfiguration<T>();
    }

    /// <summary>
    /// How documents of one type are stored: collection name, integer id, normalised key, change
    /// timestamp, updated time, and the callback that hands the stored metadata back to the document.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        internal string CollectionName = typeof(T).Name;
        internal Func<T, int> IdSelector;
        internal bool AutoAssignId = true;
        internal Func<T, string> KeySelector;
        internal Func<string, string> KeyNormalizer = key => key;
        internal bool HasChangeTime;
        internal Func<T, DateTime> UpdatedTimeSelector;
        internal bool AutoAssignUpdatedTime;
        internal Func<T, DocumentMetadata, T> MetadataApplier = (document, metadata) => document;

        public DocumentConfiguration<T> Name(string name)
        {
            CollectionName = name;
            return this;
        }

        /// <summary>With autoAssign false, a document that already carries a non-zero id keeps it on create.</summary>
        public DocumentConfiguration<T> Id(Func<T, int> id, bool autoAssign)
        {
            IdSelector = id;
            AutoAssignId = autoAssign;
            return this;
        }

        public DocumentConfiguration<T> Key(Func<T, string> key, Func<string, string> normalize)
        {
            KeySelector = key;
            KeyNormalizer = normalize;
            return this;
        }

        /// <summary>The store stamps a new change timestamp on every save.</summary>
        public DocumentConfiguration<T> ChangeTime(Func<T, string> timestamp)
        {
            HasChangeTime = true;
            return this;
        }

        /// <summary>With autoAssign the store sets the current UTC time on save; otherwise it keeps the document's own value.</summary>
        public DocumentConfiguration<T> UpdatedTime(Func<T, DateTime> updatedTime, bool autoAssign)
        {
            UpdatedTimeSelector = updatedTime;
            AutoAssignUpdatedTime = autoAssign;
            return this;
        }

        public DocumentConfiguration<T> Metadata(Func<T, DocumentMetadata, T> applyMetadata)
        {
            MetadataApplier = applyMetadata;
            return this;
        }
    }

    public class DocumentMetadata
    {
        public int Id { get; }
        public string Key { get; }
        public string Timestamp { get; }
        public DateTime UpdatedTime { get; }

        public DocumentMetadata(int id, string key, string timestamp, DateTime updatedTime)
        {
            Id = id;
            Key = key;
            Timestamp = timestamp;
            UpdatedTime = updatedTime;
        }
    }

    public class DocumentQuery
    {
        public static DocumentQuery All { get; } = new DocumentQuery(null);

        public string[] Keys { get; }

        private DocumentQuery(string[] keys)
        {
            Keys = keys;
        }

        public DocumentQuery WithKeys(params string[] keys) => new DocumentQuery(keys);
    }
}
