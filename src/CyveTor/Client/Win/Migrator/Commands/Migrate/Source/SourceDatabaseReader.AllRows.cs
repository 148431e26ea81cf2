/*
 * Reads whole tables from a SQL Server Compact source database as lazy sequences. Each method
 * opens its own connection, runs one query and yields one object per row: tag shortcuts and
 * timesheets are deserialized from JSON text, and statistics rows are mapped by column position.
 * Because these are iterators, the cancellation check, logging scope and connection open all wait
 * until enumeration starts, and the connection stays open until the caller finishes or disposes
 * the enumerator.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Finkit.ManicTime.Shared.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;


public partial class SourceDatabaseReader
{
    public IEnumerable<SourceTagShortcut> GetTagShortcutsAll(CancellationToken cancellationToken)
    {
        using IDisposable scope = LogScope.Begin(nameof(GetTagShortcutsAll), null);
        // Checked once, on the first MoveNext; later rows are not checked here, unlike in
        // GetStatisticsAll.
        cancellationToken.ThrowIfCancellationRequested();
        string sql = "SELECT [RecordXml] FROM [TagShortcuts]";
        using SqlCeConnection cn = OpenConnection(cancellationToken);

        foreach (object[] values in cn.ExecuteReader(sql))
        {
            // The RecordXml column is parsed as JSON, and a row whose text is the JSON literal
            // null yields null despite the null-forgiving operator.
            SourceTagShortcut tagShortcut = JsonConvert.DeserializeObject<SourceTagShortcut>(
                (string)values[0],
                SerializerSettings.Default)!;
            yield return tagShortcut;
        }
    }

    public IEnumerable<SourceTimeSheet> GetTimesheetsAll(CancellationToken cancellationToken)
    {
        using IDisposable scope = LogScope.Begin(nameof(GetTimesheetsAll), null);
        cancellationToken.ThrowIfCancellationRequested();
        string sql = "SELECT [RecordXml] FROM [Timesheets]";
        using SqlCeConnection cn = OpenConnection(cancellationToken);

        foreach (object[] values in cn.ExecuteReader(sql))
        {
            yield return JsonConvert.DeserializeObject<SourceTimeSheet>(
                (string)values[0],
                SerializerSettings.Default)!;
        }
    }

    public IEnumerable<SourceDbStatisticsGroup> GetStatisticsAll(CancellationToken cancellationToken)
    {
        using IDisposable scope = LogScope.Begin(nameof(GetStatisticsAll), null);
        cancellationToken.ThrowIfCancellationRequested();
        // SELECT * ties the index mapping below to the table's physical column order.
        string sql = "SELECT * FROM [Statistics]";
        using SqlCeConnection cn = OpenConnection(cancellationToken);

        foreach (object[] values in cn.ExecuteReader(sql))
        {
            // Checked per row, so a cancelled long scan stops between rows.
            cancellationToken.ThrowIfCancellationRequested();

            SourceDbStatisticsGroup sourceDbStatisticsGroup = new()
            {
                GroupName = (string)values[0],
                GroupValue = values[4] as string,
                StartDateTime = (long)values[3],
                EndDateTime = (long)values[6],
                Count = (long)values[15],
                Tags = (string)values[14],
                EndDateTimeWithNext = (long)values[16],
                Duration = (long)values[12],
            };

            yield return sourceDbStatisticsGroup;
        }
    }
}
