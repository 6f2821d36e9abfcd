// Stand-in for FastReport's page columns: how many label columns a page has and where.
using System.Collections.Generic;

namespace FastReport
{
    public class PageColumns
    {
        public int Count { get; set; }

        public float Width { get; set; }

        public List<float> Positions { get; } = new List<float>();
    }
}
