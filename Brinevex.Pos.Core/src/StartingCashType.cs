/*
 * Starting cash kinds; CashIn is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum StartingCashType
    {
        CashIn = 0,
        CashOut = 1
    }
}
