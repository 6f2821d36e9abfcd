// Stand-in for WindowsInput's VirtualKeyCode: the Windows virtual-key codes of the keys sent.
namespace WindowsInput
{
    public enum VirtualKeyCode : ushort
    {
        BACK = 0x08,
        TAB = 0x09,
        RETURN = 0x0D,
        SHIFT = 0x10,
        CONTROL = 0x11,
        SPACE = 0x20,
        LEFT = 0x25,
        RIGHT = 0x27
    }
}
