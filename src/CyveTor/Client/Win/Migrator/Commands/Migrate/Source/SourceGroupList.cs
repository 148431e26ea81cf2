/*
 * Holds a source group list: an id, a delete flag, an optional color and the ids of its groups,
 * all fixed at construction.
 */
#nullable enable

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroupList
    {
        private readonly int _groupListId;
        private readonly bool _deleteWhenNotUsed;
        private readonly int? _color;
        private readonly int[] _groupIds;

        public int Id => _groupListId;

        public bool DeleteWhenNotUsed => _deleteWhenNotUsed;

        public int? Color => _color;

        /// <summary>
        /// Returns the stored array itself, so a caller that changes an element changes this list.
        /// </summary>
        public int[] GroupIds => _groupIds;

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            _groupListId = groupListId;
            _deleteWhenNotUsed = deleteWhenNotUsed;
            _color = color;
            _groupIds = groupIds;
        }
    }
}
