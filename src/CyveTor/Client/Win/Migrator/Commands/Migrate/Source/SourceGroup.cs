/*
 * Holds one group as the migrator reads it from a source: its name, color, two optional icon byte
 * arrays, an optional folder id, optional text, a key and two flags. Every field is readonly, so a
 * group never changes after it is built. The key-based constructor fills the full one with an id
 * of 0 and no icons or folder, and WithoutFolder builds a copy rather than changing this instance.
 */
#nullable enable

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        private readonly int _groupId;
        private readonly string _displayName;
        private readonly int _color;
        private readonly byte[]? _icon16;
        private readonly byte[]? _icon32;
        /// <summary>
        /// Null means the group sits in no folder; WithoutFolder always yields this state.
        /// </summary>
        private readonly int? _folderId;
        private readonly string? _textData;
        private readonly string _key;
        private readonly bool _deleteWhenNotUsed;
        private readonly bool _skipColor;

        public int Id => _groupId;

        public string DisplayName => _displayName;

        public int Color => _color;

        public byte[]? Icon16 => _icon16;

        public byte[]? Icon32 => _icon32;

        public int? FolderId => _folderId;

        public string? TextData => _textData;

        public string Key => _key;

        public bool DeleteWhenNotUsed => _deleteWhenNotUsed;

        public bool SkipColor => _skipColor;

        /// <summary>
        /// Stores each argument as given, with no checks, so a null passed for displayName or key
        /// is kept despite their non-nullable types.
        /// </summary>
        public SourceGroup(int groupId, string displayName, int color, byte[]? icon16, byte[]? icon32, int? folderId, string? textData, string key, bool deleteWhenNotUsed, bool skipColor)
        {
            _groupId = groupId;
            _displayName = displayName;
            _color = color;
            _icon16 = icon16;
            _icon32 = icon32;
            _folderId = folderId;
            _textData = textData;
            _key = key;
            _deleteWhenNotUsed = deleteWhenNotUsed;
            _skipColor = skipColor;
        }

        /// <summary>
        /// The shape of the readers that see a group by its keys; its active color stands for its color,
        /// and its parent and tag keys and its duration do not carry over.
        /// </summary>
        public SourceGroup(string key, string? parentKey, string tagKey, int activeColor, int inactiveColor, System.TimeSpan duration, string? name, string? textData, bool deleteWhenNotUsed, bool skipColor)
            : this(0, name ?? key, activeColor, null, null, null, textData, key, deleteWhenNotUsed, skipColor)
        {
        }

        /// <summary>
        /// A null timelineName joins as an empty string, so FullName becomes "/" + DisplayName,
        /// while TimelineName stays null; for "Tags" and "Work" the result is ("Tags/Work", "Tags",
        /// "Work", Key).
        /// </summary>
        public (string FullName, string? TimelineName, string Name, string Key) GetFullName(string? timelineName)
        {
            return (timelineName + "/" + DisplayName, timelineName, DisplayName, Key);
        }

        /// <summary>
        /// Every field but the folder id passes through unchanged, and the icon arrays are the same
        /// array objects, so the copy and the original share them.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return new SourceGroup(
                _groupId,
                _displayName,
                _color,
                _icon16,
                _icon32,
                null,
                _textData,
                _key,
                _deleteWhenNotUsed,
                _skipColor
            );
        }
    }
}
