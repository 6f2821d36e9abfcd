using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Floor plans to save together with the plans and tables to delete, stored in one go.
    /// </summary>
    public class FloorPlanUpdateRequest
    {
        public List<FloorPlan> FloorPlans { get; set; } = new List<FloorPlan>();

        public List<FloorPlan> DeletedFloorPlans { get; set; } = new List<FloorPlan>();

        public List<FloorPlanTable> DeletedFloorPlanTables { get; set; } = new List<FloorPlanTable>();
    }
}
