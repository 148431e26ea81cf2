/*
 * Lists three choices with fixed numeric values.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
	public enum ApplyTo
	{
		/// <summary>
		/// Zero, so an unset ApplyTo value defaults to All.
		/// </summary>
		All = 0,
		Selected = 1,
		NotSelected = 2
	}
}
