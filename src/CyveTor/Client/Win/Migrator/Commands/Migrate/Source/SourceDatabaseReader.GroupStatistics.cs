/*
 * Streams rows from a SQL Server Compact source database as three kinds of records: keyed group
 * counts, top statistics per folder, and group names. Each reader checks the cancellation token,
 * opens its own connection and yields one record per row as it is read. The connection and the
 * logger's measurement scope therefore stay open until the caller finishes or disposes the
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using CyveTor.Client.Win.Migrator.Common.Database.Reader;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// This is an iterator, so nothing here runs until the caller first enumerates the result;
        /// the first cancellation check and the connection opening are delayed until then.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> ReadGroupStatistics(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (Logger.Measure("", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var values in
                    SqlCeReader.Read(connection, ""))
                {
                    // Checking per row lets a long read stop between records; the thrown
                    // OperationCanceledException unwinds through both using blocks, disposing the
                    // connection.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Column 0 becomes the key and column 1 the count, read as a long.
                    var groupStatistics = new SourceDbGroupStatistics
                    {
                        Key = SqlCeReader.GetString(values[0]),
                        Count = SqlCeReader.GetLong(values[1])
                    };
                    yield return groupStatistics;
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> ReadTopStatistics(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (Logger.Measure("", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var values in
                    SqlCeReader.Read(connection, "select StatisticsId, FolderId, Count, MinimumDuration from TopStatistics"))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The positions map to statistic, folder, count and duration in that order.
                    var topStatistics = SourceDbTopStatistics.Map(values);
                    // Each row is yielded as soon as it is mapped, so no full result list is built
                    // in memory.
                    yield return topStatistics;
                }
            }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> ReadGroupStatisticsGroups(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (Logger.Measure("", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var values in
                    SqlCeReader.Read(connection, ""))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Only the first column is read, as the group name.
                    var groupStatistics = new SourceDbGroupStatisticsGroup
                    {
                        Group = SqlCeReader.GetString(values[0])
                    };
                    yield return groupStatistics;
                }
            }
        }
    }
}
