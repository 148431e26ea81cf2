/*
 * Lists fifteen date range choices, numbered from 0 in declaration order, so an unset value is
 * Today.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
	public enum SourceDateRangeType
	{
		Today,
		Week,
		Month,
		Year,
		WeekToDate,
		MonthToDate,
		YearToDate,
		PreviousWeek,
		PreviousMonth,
		PreviousYear,
		Last7Days,
		Last30Days,
		LastYear,
		Custom,
		/// <summary>
		/// Last member, numbered 14.
		/// </summary>
		MaxRange
	}
}
