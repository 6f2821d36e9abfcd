/*
 * Paper sizes with explicit values; RollPaper58 is zero and the default.
 */
namespace Brinevex.Pos.Core
{
    public enum PaperSize
    {
        RollPaper58 = 0,
        RollPaper80 = 1,
        A4 = 2
    }
}
