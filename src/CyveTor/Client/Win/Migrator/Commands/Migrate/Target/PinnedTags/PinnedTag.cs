/*
 * Holds one tag, with all of its parts kept in a single string.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public class PinnedTag
    {
        public string TagParts { get; set; }
    }
}
