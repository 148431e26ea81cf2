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

        public int FolderId => _folderId;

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
    }
}
