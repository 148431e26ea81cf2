// Stand-in for the outside shared library's timesheet rounding option (Finkit.ManicTime.Shared.TimeSheet).
namespace Finkit.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// Which way a rounded duration goes; stored by value, so members are only added at the end.
    /// </summary>
    public enum RoundingOption
    {
        Nearest,
        Up,
        Down
    }
}
