namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// The serialized pinned tags of the source, in the order they are pinned.
    /// </summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] Tags { get; set; }

        public SourcePinnedTag[] ToTags()
        {
            return Tags;
        }
    }
}
