/*
 * Carries saved rounding settings for a timesheet view, using the shared library's RoundingOption
 * for how to round. Each property is a plain read-write pair over its field, so values pass in and
 * out unchanged. A new instance has rounding off, a precision of 0 and the option's zero value.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        private bool _enableRounding;
        /// <summary>
        /// Stored as given, with no range check, so 0 or a negative number is kept as is.
        /// </summary>
        private int _roundingPrecision;
        private RoundingOption _roundingOption;
        /// <summary>
        /// False by default.
        /// </summary>
        private bool _neverRoundToZero;

        public bool EnableRounding
        {
            get
            {
                return this._enableRounding;
            }
            set
            {
                this._enableRounding = value;
            }
        }

        public int RoundingPrecision
        {
            get
            {
                return this._roundingPrecision;
            }
            set
            {
                this._roundingPrecision = value;
            }
        }

        public RoundingOption RoundingOption
        {
            get
            {
                return this._roundingOption;
            }
            set
            {
                this._roundingOption = value;
            }
        }

        public bool NeverRoundToZero
        {
            get
            {
                return this._neverRoundToZero;
            }
            set
            {
                this._neverRoundToZero = value;
            }
        }
    }
}
