/*
 * Four end-of-day choices; None, being zero, is the default value.
 */
namespace Brinevex.Pos.Core
{
    public enum CloseDayOption
    {
        None,
        ClockOut,
        ClockOutAllUsers,
        CloseBusinessDay
    }
}
