// Stand-in for FastReport's preview control (a Windows Forms control): the stand-in renders no
// pages, so it shows none; it keeps the style and zoom it is given.
using FastReport.Utils;
using System.Windows.Forms;

namespace FastReport.Preview
{
    public class PreviewControl : UserControl
    {
        public UIStyle UIStyle { get; set; }

        public float Zoom { get; set; } = 1;

        public void ZoomIn()
        {
        }

        public void ZoomOut()
        {
        }

        public void ZoomWholePage()
        {
        }

        public void ZoomPageWidth()
        {
        }

        public void RefreshReport()
        {
        }
    }
}
