// Stand-in for the outside storage library's timesheets (Shared.Storage.Timesheets), stored as documents in the target file.
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.TimeSheet;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// A saved timesheet view: the timeline, group folder and group list it reports on, and its
    /// columns, date range and rounding.
    /// </summary>
    public class Timesheet
    {
        public string TimelineKey { get; set; }
        public string GroupFolderKey { get; set; }
        public Guid GroupListGuid { get; set; }
        public DateTime Time { get; set; }
        public bool IncludeComments { get; set; }
        public bool HideZeroResultColumns { get; set; }
        public int[] ColumnTypes { get; set; }
        public int DateRangeType { get; set; }
        public int DateRangeFrom { get; set; }
        public int DateRangeTo { get; set; }
        public bool EnableRounding { get; set; }
        public int RoundingPrecision { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public bool NeverRoundToZero { get; set; }
    }

    public class TimesheetDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<Timesheet>());
        }

        public Task SaveTimesheet(Timesheet timesheet, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(timesheet, cancellationToken);
        }
    }
}
