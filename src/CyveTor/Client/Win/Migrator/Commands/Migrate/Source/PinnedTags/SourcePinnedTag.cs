/*
 * One pinned tag, whose tag parts are held as a single string.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTag
    {
        public string TagParts { get; set; }
    }
}
