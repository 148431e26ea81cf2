/*
 * Carries a saved timesheet date range: its type plus two whole numbers, From and To. The
 * properties are plain read-write pairs; a new instance holds the enum's zero value and 0 for both
 * bounds.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        private SourceDateRangeType _dateRangeType;
        /// <summary>
        /// Setters store any value, so nothing here keeps From at or below To.
        /// </summary>
        private int _from;
        private int _to;

        public SourceDateRangeType DateRangeType
        {
            get
            {
                return this._dateRangeType;
            }
            set
            {
                this._dateRangeType = value;
            }
        }

        public int From
        {
            get
            {
                return this._from;
            }
            set
            {
                this._from = value;
            }
        }

        public int To
        {
            get
            {
                return this._to;
            }
            set
            {
                this._to = value;
            }
        }
    }
}
