/*
 * Builds the statistics groups for migration from the source database. All statistics-related
 * source tables are read into memory up front. Each statistic in a group then becomes one of three
 * kinds of DTO, chosen by which extra rows exist for it: a group statistic, a top statistic, or a
 * plain one. Group and folder names are expanded to full names qualified by the statistic's
 * timeline name. A second helper matches a timeline's stored change log text against the known
 * change log schemas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Exceptions;
using Finkit.ManicTime.Shared.Helpers;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal static class StatisticsMigrator
{
    /// <summary>
    /// The explicit values 0 to 3 are the integers that GetType returns for each suffix.
    /// </summary>
    internal enum ValueKind
    {
        Default = 0,
        Alternate = 1,
        Legacy = 2,
        Extended = 3
    }

    /// <summary>
    /// Pairs each ValueKind with its suffix text, so GetType can look up the kind from the text.
    /// </summary>
    private static readonly BiDictionary<ValueKind, String> SkippedFolderTypeSuffixes =
        new BiDictionary<ValueKind, String>
        {
            { ValueKind.Default, "(group)" },
            { ValueKind.Alternate, "(tag)" },
            { ValueKind.Legacy, "(groupTag)" },
            { ValueKind.Extended, "(project)" }
        };

    public static StatisticsGroupDto[] BuildStatisticsGroups(
        SourceDatabaseReader reader,
        CancellationToken cancellationToken)
    {
        // All six reads are materialized before the loop, so the per-statistic lookups below scan
        // in-memory arrays and do not query the reader again.
        var statisticsGroups = reader
            .ReadGroupedStatistics(cancellationToken)
            .ToArray();

        var statistics = reader
            .ReadStatistics(cancellationToken)
            .ToArray();

        var topStatistics = reader
            .ReadTopStatistics(cancellationToken)
            .ToArray();

        var globalGroupStatistics = reader
            .ReadGlobalGroupStatistics(cancellationToken)
            .ToArray();

        var groupedGroupStatistics = reader
            .ReadGroupedGroupStatistics(cancellationToken)
            .ToArray();

        var timelines = reader
            .ReadTimelines(cancellationToken)
            .ToArray();

        var statisticsGroupDtos = new List<StatisticsGroupDto>();

        foreach (var statisticsGroup in statisticsGroups)
        {
            // A group with no matching statistics still produces a StatisticsGroupDto, with an
            // empty statistics list.
            var groupStatistics = statistics.Where(x =>
                statisticsGroup.Id == x.StatisticsGroupId);

            var statisticsDtos = new List<StatisticsDto>();

            foreach (var globalStatistic in groupStatistics)
            {
                // When the timeline is missing, sourceTimelineName stays null, and every full name
                // built below is computed with a null timeline name.
                var sourceTimeline = timelines
                    .FirstOrDefault(x => x.Id == globalStatistic.TimelineId);

                var topStatistic = topStatistics
                    .FirstOrDefault(x => x.StatisticsId == globalStatistic.Id);

                var globalGroupStatistic = globalGroupStatistics
                    .FirstOrDefault(x => x.StatisticsId == globalStatistic.Id);

                String sourceTimelineName = sourceTimeline != null ? sourceTimeline.Name : null;

                // A global group row takes precedence: a statistic that also has a top statistic
                // row is still migrated as a group statistic, and the continue skips the other
                // branches.
                if (globalGroupStatistic != null)
                {
                    var groupedGroups = groupedGroupStatistics
                        .Where(x => x.StatisticsId == globalStatistic.Id)
                        .ToArray();

                    // A grouped row may carry a GroupId, a FolderId, both or neither, so the two
                    // id lists are filtered separately.
                    var groupIds = groupedGroups
                        .Where(x => x.GroupId != null)
                        .Select(x => x.GroupId.Value)
                        .ToArray();

                    var groupedFolderIds = groupedGroups
                        .Where(x => x.FolderId != null)
                        .Select(x => x.FolderId.Value)
                        .ToArray();

                    // GetGroups is called only for a non-empty id list, so no query runs with an
                    // empty id set.
                    var groupTags = groupIds.Any() ? reader.GetGroups(groupIds, cancellationToken).ToArray() : new SourceGroup[0];

                    var groupFolderIds = groupTags
                        .Where(x => x.FolderId != null)
                        .Select(x => x.FolderId.Value)
                        .ToArray();

                    Dictionary<Int32, String> groupNameById;

                    // Skipping GetFolders when both id lists are empty avoids a query with an
                    // empty id set; the empty map then yields null names.
                    if (groupFolderIds.Any() || groupedFolderIds.Any())
                    {
                        // Folder ids from the groups' own folders and from the grouped rows are
                        // merged so GetFolders runs once; for example {3,5} and {5,7} give
                        // {3,5,7}.
                        var identifiers = Enumerable.Union(groupFolderIds, groupedFolderIds)
                            .Distinct()
                            .ToArray();

                        groupNameById = reader
                            .GetFolders(identifiers, cancellationToken)
                            .ToDictionary(x => x.Id,
                                x => GetFullName(sourceTimelineName, x));
                    }
                    else
                    {
                        groupNameById = new Dictionary<Int32, String>();
                    }

                    // Each group key pairs the group's full name with a type resolved from the
                    // timeline name and the full name of the group's folder. That folder name is
                    // null when the group has no folder or GetFolders did not return it.
                    var groups = groupTags
                        .Select(x => new StatisticsGroupKeyDto(
                            GetFullName(sourceTimelineName, x),
                            (Int32)GroupKeyTypeResolver.Resolve(
                                sourceTimelineName,
                                null,
                                x.FolderId.HasValue ? groupNameById.GetValueOrDefault(x.FolderId.Value) : null)))
                        .ToArray();

                    // Folders whose id was not returned by GetFolders produce null entries here,
                    // keeping the list the same length and order as the source rows.
                    var folderNames = groupedFolderIds
                        .Select(x => groupNameById.GetValueOrDefault(x))
                        .ToArray();

                    // Group statistics get a new GUID on every run, so migrating the same source
                    // twice yields different identifiers.
                    statisticsDtos.Add(StatisticsDto.CreateGroupStatisticsDto(
                        Guid.NewGuid().ToString(),
                        globalStatistic.Name,
                        globalStatistic.StatisticsType,
                        sourceTimelineName,
                        globalStatistic.Configuration,
                        groups,
                        folderNames,
                        globalGroupStatistic.GroupingType,
                        globalStatistic.Position));
                    continue;
                }

                if (topStatistic != null)
                {
                    // Single throws unless exactly one folder comes back for the id, and that
                    // aborts building all groups.
                    String folderName = topStatistic.FolderId.HasValue
                        ? GetFullName(
                            sourceTimelineName,
                            reader.GetFolders(new[] { topStatistic.FolderId.Value }, cancellationToken).Single())
                        : null;

                    statisticsDtos.Add(StatisticsDto.CreateTopStatisticsDto(
                        globalStatistic.Name,
                        globalStatistic.StatisticsType,
                        sourceTimelineName,
                        globalStatistic.Configuration,
                        topStatistic.Count,
                        topStatistic.MinimumDuration,
                        folderName));
                    continue;
                }

                // A statistic with neither a global group row nor a top statistic row keeps only
                // its name, type and configuration; its timeline name is not passed on.
                statisticsDtos.Add(new StatisticsDto(
                    null,
                    globalStatistic.Name,
                    globalStatistic.StatisticsType,
                    null,
                    globalStatistic.Configuration,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null));
            }

            // The group id is passed as 0, and the timestamp is the time of migration rather than
            // a value read from the source.
            statisticsGroupDtos.Add(new StatisticsGroupDto(
                0,
                statisticsGroup.Name,
                statisticsGroup.GroupType,
                statisticsGroup.IntervalType,
                statisticsGroup.Day,
                statisticsGroup.SignificantDayOffset,
                null,
                DateTime.UtcNow,
                statisticsDtos));
        }

        return statisticsGroupDtos.ToArray();
    }

    /// <summary>
    /// The group's GetFullName returns a four-part tuple; only the name is kept.
    /// </summary>
    private static String GetFullName(String sourceTimelineName, SourceGroup @group)
    {
        var (name, _, _, _) = @group
            .GetFullName(sourceTimelineName);
        return name;
    }

    /// <summary>
    /// The folder's GetFullName returns a three-part tuple; only the name is kept.
    /// </summary>
    private static String GetFullName(String sourceTimelineName, SourceFolder folder)
    {
        var (name, _, _) = folder
            .GetFullName(sourceTimelineName);
        return name;
    }

    /// <summary>
    /// Looks up the ValueKind paired with the given suffix text and returns its integer value; for
    /// example "(tag)" gives Alternate, which is 1.
    /// </summary>
    private static Int32 GetType(String type) => (Int32)SkippedFolderTypeSuffixes[type];

    private static String GetChangeLogString(SourceTimeline timeline)
    {
        // A schema matches only when its serialized change log equals the timeline's stored string
        // exactly, so on success the returned string equals timeline.Timeline.
        var schema = ChangeLogSchemas
            .All
            .FirstOrDefault(x => x.GetChangeLog().SerializeToJsonString() == timeline.Timeline);

        // When no known schema matches, migration stops with an error that includes the unmatched
        // timeline text.
        if (schema is null)
            throw Error.From(
                $"Exception during migration to v5. Timeline {timeline.Timeline} is not found.");

        return schema
            .GetChangeLog()
            .SerializeToJsonString();
    }
}
