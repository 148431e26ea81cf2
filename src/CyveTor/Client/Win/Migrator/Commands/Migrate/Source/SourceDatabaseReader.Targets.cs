using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using Shared.Storage.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Reads the source records of the timesheet, active tag and recent search steps as their
    /// target types; a record the source does not hold reads as null.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Each timesheet's source timeline id becomes the key of the timeline that the timeline
        /// step migrated it to; a timesheet of a timeline that step left out is left out too.
        /// </summary>
        public Timesheet[] ReadTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            return GetTimesheetsAll(cancellationToken)
                .Where(x => migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(x.TimelinesKey))
                .Select(x => new Timesheet
                {
                    TimelineKey = migrationInfo.SourceTimelineIdToTargetTimelineMap[x.TimelinesKey].TimelineKey,
                    GroupFolderKey = x.GroupFolderKey,
                    GroupListGuid = x.GroupListGuid,
                    Time = x.Time,
                    IncludeComments = x.ColumnsViewSave.IncludeComments,
                    HideZeroResultColumns = x.ColumnsViewSave.HideZeroResultColumns,
                    ColumnTypes = x.ColumnsViewSave.ColumnTypes,
                    DateRangeType = (int)x.DateRangeViewSave.DateRangeType,
                    DateRangeFrom = x.DateRangeViewSave.From,
                    DateRangeTo = x.DateRangeViewSave.To,
                    EnableRounding = x.RoundViewSave.EnableRounding,
                    RoundingPrecision = x.RoundViewSave.RoundingPrecision,
                    RoundingOption = x.RoundViewSave.RoundingOption,
                    NeverRoundToZero = x.RoundViewSave.NeverRoundToZero,
                })
                .ToArray();
        }

        public LastActiveTagController ReadLastActiveTagController(CancellationToken cancellationToken)
        {
            var source = GetLastActiveTagController(cancellationToken);
            return source == null ? null : new LastActiveTagController(source.Tags, source.Notes);
        }

        public LastStopwatchTag ReadLastStopwatchTag(CancellationToken cancellationToken)
        {
            var source = GetLastStopwatchTag(cancellationToken);
            return source == null ? null : new LastStopwatchTag(source.Tags, source.Notes);
        }

        public LastTimerDurations ReadLastTimerDurations(CancellationToken cancellationToken)
        {
            var source = GetLastTimerDurations(cancellationToken);
            return source == null
                ? null
                : new LastTimerDurations(source.Durations.Select(x => new LastDurationKeyValuePair(x.Key, x.Value)).ToList());
        }

        public LastPomodoroTag ReadLastPomodoroTag(CancellationToken cancellationToken)
        {
            var source = GetLastPomodoroTag(cancellationToken);
            return source == null
                ? null
                : new LastPomodoroTag(
                    new TagNoteCombination(source.WorkTags, source.WorkNotes),
                    new TagNoteCombination(source.BreakTags, source.BreakNotes));
        }

        /// <summary>
        /// Each timeline's searches are keyed by the key of the timeline that the timeline step
        /// migrated it to; the searches of a timeline that step left out are left out too.
        /// </summary>
        public RecentSearches ReadRecentSearches(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var source = GetRecentSearches(cancellationToken);
            return source == null
                ? null
                : new RecentSearches(source.TimelineSearches
                    .Where(x => migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(x.Key))
                    .ToDictionary(
                        x => migrationInfo.SourceTimelineIdToTargetTimelineMap[x.Key].TimelineKey,
                        x => x.Value));
        }
    }
}
