/*
 * Reads the source's statistics tables as lazily enumerated rows, each public reader handing its
 * SQL and row mapper to one shared iterator. That iterator starts a timing scope named after the
 * calling reader and opens a connection only when enumeration begins. Both stay open until the
 * caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// The statistics groups, in id order.
		/// </summary>
		public IEnumerable<SourceDbStatisticsGroup> ReadGroupedStatistics(CancellationToken cancellationToken)
		{
			return ReadStatisticsRows(nameof(ReadGroupedStatistics),
				"select Id, Name, GroupType, IntervalType, Day, SignificantDayOffset from Statistics_groups order by Id",
				SourceDbStatisticsGroup.Map, cancellationToken);
		}

		public IEnumerable<SourceDbStatistics> ReadStatistics(CancellationToken cancellationToken)
		{
			return ReadStatisticsRows(nameof(ReadStatistics),
				"select Id, StatisticsGroupId, TimelineId, Name, StatisticsType, Configuration, Position from [Statistics] order by Id",
				SourceDbStatistics.Map, cancellationToken);
		}

		/// <summary>
		/// No order by here, so the query does not fix the order of these rows.
		/// </summary>
		public IEnumerable<SourceDbGroupStatistics> ReadGlobalGroupStatistics(CancellationToken cancellationToken)
		{
			return ReadStatisticsRows(nameof(ReadGlobalGroupStatistics),
				"select StatisticsId, GroupingType from GroupStatistics",
				SourceDbGroupStatistics.Map, cancellationToken);
		}

		public IEnumerable<SourceDbGroupStatisticsGroup> ReadGroupedGroupStatistics(CancellationToken cancellationToken)
		{
			return ReadStatisticsRows(nameof(ReadGroupedGroupStatistics),
				"select StatisticsId, GroupId, FolderId from GroupStatistics_groups",
				SourceDbGroupStatisticsGroup.Map, cancellationToken);
		}

		/// <summary>
		/// As an iterator, this opens no connection until the first MoveNext; a caller that stops
		/// early still closes the connection and timing scope through the using blocks when the
		/// enumerator is disposed.
		/// </summary>
		private IEnumerable<T> ReadStatisticsRows<T>(string name, string query, System.Func<object[], T> map, CancellationToken cancellationToken)
		{
			using (Timing.Start($"{nameof(SourceDatabaseReader)}.{name}"))
			using (var connection = OpenConnection(cancellationToken))
			{
				// The token is checked here only once, before the first row.
				cancellationToken.ThrowIfCancellationRequested();
				foreach (var row in connection.ReadAll(query, map))
				{
					yield return row;
				}
			}
		}
	}
}
