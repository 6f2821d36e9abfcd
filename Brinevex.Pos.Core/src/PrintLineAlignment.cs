/*
 * Line alignments; Left is zero and so the default alignment.
 */
namespace Brinevex.Pos.Core
{
    public enum PrintLineAlignment
    {
        Left = 0,
        Center
    }
}
