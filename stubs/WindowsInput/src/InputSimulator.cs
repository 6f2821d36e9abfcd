// Stand-in for WindowsInput's InputSimulator, which sends key strokes to the focused window: a
// keyboard is a device, so the stand-in sends nothing.
namespace WindowsInput
{
    public static class InputSimulator
    {
        public static void SimulateKeyPress(VirtualKeyCode keyCode)
        {
        }

        public static void SimulateModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
        }

        public static void SimulateTextEntry(string text)
        {
        }
    }
}
