// Stand-in for FastReport's BandBase: a horizontal band holding report objects and an optional
// child band printed after it.
using System.Collections.Generic;

namespace FastReport
{
    public class BandBase : ReportComponentBase
    {
        private ChildBand child;

        public BandBase()
        {
            Objects = new ChildCollection<ReportComponentBase>(this);
        }

        public ChildCollection<ReportComponentBase> Objects { get; }

        public ChildBand Child { get => child; set => child = Adopt(child, value); }

        public string EvenStyle { get; set; }

        public override List<Base> ChildObjects
        {
            get
            {
                var objects = new List<Base>(Objects);

                if (Child != null)
                {
                    objects.Add(Child);
                }

                return objects;
            }
        }

        /// <summary>
        /// A child band becomes the band's Child; any other object joins its Objects.
        /// </summary>
        public void AddChild(Base obj)
        {
            if (obj is ChildBand childBand)
            {
                Child = childBand;
            }
            else if (obj is ReportComponentBase component)
            {
                Objects.Add(component);
            }
        }

        public override void RemoveChild(Base obj)
        {
            if (obj != null && obj == Child)
            {
                Child = null;
            }
            else
            {
                Objects.Remove(obj as ReportComponentBase);
            }
        }
    }
}
