/*
 * Carries saved column settings for a timesheet view as three plain read-write properties that
 * store whatever is assigned. A new instance starts with both flags false and no column types.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        private bool _includeComments;
        private bool _hideZeroResultColumns;
        /// <summary>
        /// Stays null until ColumnTypes is set, so readers must allow for a missing array.
        /// </summary>
        private int[] _columnTypes;

        public bool IncludeComments
        {
            get
            {
                return this._includeComments;
            }
            set
            {
                this._includeComments = value;
            }
        }

        public bool HideZeroResultColumns
        {
            get
            {
                return this._hideZeroResultColumns;
            }
            set
            {
                this._hideZeroResultColumns = value;
            }
        }

        public int[] ColumnTypes
        {
            get
            {
                return this._columnTypes;
            }
            set
            {
                this._columnTypes = value;
            }
        }
    }
}
