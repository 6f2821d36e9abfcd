/*
 * Order change kinds; Add is zero and so the default value.
 */
namespace Brinevex.Pos.Core
{
    public enum OrderChangeAction
    {
        Add = 0,
        Remove,
        Replace,
        Reset
    }
}
