/*
 * Lists the four sides a resize can act on.
 */
namespace Brinevex.Pos.Common
{
    public enum ResizeDirection
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
