// Stand-in for FastReport's ComponentBase: an object with a position and a size.
using System.Windows.Forms;

namespace FastReport
{
    public abstract class ComponentBase : Base
    {
        // Kept as a number, so that report objects load where Windows Forms does not (the tests).
        private int dock;

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public bool Visible { get; set; } = true;

        public DockStyle Dock { get => (DockStyle)dock; set => dock = (int)value; }

        public string Tag { get; set; }
    }
}
