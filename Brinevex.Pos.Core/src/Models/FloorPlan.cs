using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A named floor with its tables.
    /// </summary>
    public class FloorPlan
    {
        public object Id { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public List<FloorPlanTable> Items { get; set; } = new List<FloorPlanTable>();
    }
}
