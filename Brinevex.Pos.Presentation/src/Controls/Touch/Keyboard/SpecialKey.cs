namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
    /// <summary>
    /// Function of a key that sends no text of its own.
    /// </summary>
    public enum SpecialKey
    {
        None,
        Backspace,
        Shift,
        Ctrl,
        CapsLock,
        Tab,
        AltTab,
        Left,
        Right,
        Space,
        Enter
    }
}
