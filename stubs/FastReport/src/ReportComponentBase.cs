// Stand-in for FastReport's ReportComponentBase: a printable object with a border.
using System;

namespace FastReport
{
    public abstract class ReportComponentBase : ComponentBase
    {
        public Border Border { get; set; } = new Border();

        public bool CanGrow { get; set; }

        public bool CanShrink { get; set; }

        public PrintOn PrintOn { get; set; }

        /// <summary>
        /// The object's place among its band's objects; 0 is the bottom.
        /// </summary>
        public int ZOrder
        {
            get => (Parent as BandBase)?.Objects.IndexOf(this) ?? 0;
            set
            {
                if (Parent is BandBase band)
                {
                    band.Objects.Remove(this);
                    band.Objects.Insert(Math.Min(Math.Max(value, 0), band.Objects.Count), this);
                }
            }
        }

        /// <summary>
        /// Raised by the renderer before the object is printed; the stand-in renders nothing.
        /// </summary>
        public event EventHandler BeforePrint;
    }
}
