/*
 * Main window layouts; TouchScreen is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum MainWindowLayout
    {
        TouchScreen = 0,
        Keyboard
    }
}
