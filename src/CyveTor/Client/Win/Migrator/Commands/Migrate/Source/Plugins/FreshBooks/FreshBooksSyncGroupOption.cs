/*
 * Lists three grouping choices, numbered 0 to 2 in order; DayTagNote is the default value.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
	public enum FreshBooksSyncGroupOption
	{
		DayTagNote,
		DayTagCombinedNotes,
		DayTagWithoutNotes
	}
}
