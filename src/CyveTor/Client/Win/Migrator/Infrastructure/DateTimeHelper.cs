/*
 * Date and time utilities: comparing and clipping times, building offsets from local and UTC
 * pairs, formatting ISO 8601 and quoted SQL literals, parsing JSON strings, and finding day, week,
 * month and year boundaries. Members are static and share no state, and each non-nullable
 * ToSqlString forwards to its nullable twin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Infrastructure;

public static class DateTimeHelper {
	/// <summary>
	/// FFFFFFF drops trailing zero fraction digits, and drops the dot when the fraction is zero; K
	/// appends the offset, such as +02:00.
	/// </summary>
	private const string IsoUniversalDateFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

	/// <summary>
	/// Returns minimum time from all arguments.
	/// </summary>
	public static DateTime GetMinTime(DateTime time1, DateTime time2) {
		return time1 < time2 ? time1 : time2;
	}

	/// <summary>
	/// Returns maximum time from all arguments.
	/// </summary>
	public static DateTime GetMaxTime(DateTime time1, DateTime time2) {
		return time1 > time2 ? time1 : time2;
	}

	public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime) {
		// Local 14:00 with UTC 12:00 gives an offset of +02:00; DateTimeOffset throws if the
		// difference is not whole minutes or exceeds 14 hours.
		return new DateTimeOffset(localTime, localTime - utcTime);
	}

	public static string FormatIso8601(this DateTimeOffset time) {
		return time.ToString(IsoUniversalDateFormat, CultureInfo.InvariantCulture);
	}

	public static string ToSqlString(this DateTime time) {
		return ((DateTime?)time).ToSqlString();
	}

	public static string ToSqlString(this DateTime? time) {
		if (time is null) {
			throw new NullReferenceException("Time is not set");
		}

		return string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fffffff zzz}'", time);
	}

	public static string ToSqlString(this DateTimeOffset time) {
		return ((DateTimeOffset?)time).ToSqlString();
	}

	public static string ToSqlString(this DateTimeOffset? time) {
		if (time is null) {
			throw new NullReferenceException("Time is not set");
		}

		return string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fffffff zzz}'", time);
	}

	public static DateTime ParseJsonDateTime(this string time) {
		// The exact round-trip pattern is tried first; other shapes fall back to a general parse,
		// which throws FormatException on unreadable text.
		return DateTime.TryParseExact(time, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)
			       ? parsed
			       : DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	public static DateTimeOffset ParseJsonDateTimeOffset(this string time) {
		return DateTimeOffset.TryParseExact(time, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)
			       ? parsed
			       : DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime) {
		var dateStart = date.Date;
		var dateEnd = dateStart.AddDays(1);

		// Clips the day, from midnight to the next midnight, to the range: a startTime of 22:00
		// that day and an endTime of 03:00 the next day give 22:00 to midnight, which is 2 hours.
		var start = dateStart < startTime ? startTime : dateStart;
		var end = dateEnd > endTime ? endTime : dateEnd;

		return end - start;
	}

	public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek) {
		// Both ends count once truncated to midnight; a null daysOfWeek keeps every day, and an
		// empty array keeps none.
		for (var date = start.Date; date <= end.Date; date = date.AddDays(1)) {
			if (daysOfWeek != null && daysOfWeek.Contains(date.DayOfWeek) == false) {
				continue;
			}

			yield return date;
		}
	}

	public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek) {
		while (date.DayOfWeek != firstDayOfWeek) {

			// One pass reaches the prior firstDayOfWeek: Wednesday with Monday first steps back
			// 3-1=2 days, and Sunday steps back 7-(1-0)=6 days.
			var daysToDecrease = firstDayOfWeek <= date.DayOfWeek
				                     ? (int)date.DayOfWeek - (int)firstDayOfWeek
				                     : 7 - ((int)firstDayOfWeek - (int)date.DayOfWeek);

			date = date.AddDays(-daysToDecrease);
		}

		return date.Date;
	}

	public static DateTime GetMonthFirstDate(this DateTime date) {
		return new DateTime(date.Year, date.Month, 1);
	}

	public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date) {
		return new DateTime(date.Year, date.Month, 1);
	}

	public static DateTime GetYearFirstDate(this DateTime date) {
		return new DateTime(date.Year, 1, 1);
	}
}
