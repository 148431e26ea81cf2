/*
 * Lists three levels, None through Strict, numbered 0 to 2; None is the default value.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
	public enum ApproveServerTagsType
	{
		None,
		Warn,
		Strict
	}
}
