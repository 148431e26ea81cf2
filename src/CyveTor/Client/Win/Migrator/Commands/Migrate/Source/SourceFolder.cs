using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable record of one folder as read from the source store; all values are fixed at
    /// construction and the constructor does no validation.
    /// </summary>
    public class SourceFolder
    {
        private readonly int _folderId;
        private readonly string _displayName;
        private readonly int _color;
        private readonly string _key;

        public int Id => _folderId;

        public string DisplayName => _displayName;

        public int Color => _color;

        public string Key => _key;

        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            _folderId = folderId;
            _displayName = displayName;
            _color = color;
            _key = key;
        }

        /// <summary>
        /// The shape of the readers that see a folder by its keys; only its key and its tag's key, as
        /// its name, carry over.
        /// </summary>
        public SourceFolder(string key, string parentKey, string tagKey, string isPrimaryTag)
            : this(0, tagKey, 0, key)
        {
        }

        /// <summary>
        /// The shape of the readers that see a folder as a dated row; only the id carries over.
        /// </summary>
        public SourceFolder(int id, int folderId, DateTime start, DateTime? end)
            : this(id, null, 0, null)
        {
        }

        public static string SeparateWithCommas(IEnumerable<string> values) => string.Join(", ", values);

        public (string FullName, string TimelineName, string Name) GetFullName(string timelineName)
        {
            return (timelineName + "/" + DisplayName, timelineName, DisplayName);
        }
    }
}
