using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// One saved timesheet of the source: the timeline (its Timelines row id), group folder and
    /// group list it reports on, and its saved columns, date range and rounding views.
    /// </summary>
    public class SourceTimeSheet
    {
        public int Id { get; set; }
        public string GroupFolderKey { get; set; }
        public int TimelinesKey { get; set; }
        public Guid GroupListGuid { get; set; }
        public DateTime Time { get; set; }
        public SourceColumnsViewSave ColumnsViewSave { get; set; }
        public SourceDateRangeViewSave DateRangeViewSave { get; set; }
        public SourceRoundViewSave RoundViewSave { get; set; }

        /// <summary>
        /// Maps a row of Id, GroupFolderKey, TimelinesKey, GroupListGuid, Time; the views are
        /// only in the record's JSON.
        /// </summary>
        public static SourceTimeSheet Map(object[] values)
        {
            return new SourceTimeSheet
            {
                Id = (int)values[0],
                GroupFolderKey = (string)values[1],
                TimelinesKey = (int)values[2],
                GroupListGuid = (Guid)values[3],
                Time = (DateTime)values[4],
            };
        }
    }
}
