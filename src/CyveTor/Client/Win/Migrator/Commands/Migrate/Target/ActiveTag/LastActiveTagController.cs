/*
 * A subclass of TagNoteCombination that adds nothing; its constructor passes tags and notes to the
 * base.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagController : TagNoteCombination
    {
        public LastActiveTagController( string[] tags, string notes ) : base( tags, notes )
        {
        }
    }
}
