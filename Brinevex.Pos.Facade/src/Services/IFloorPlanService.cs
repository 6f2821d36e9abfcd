/*
 * Declares listing floor plans, creating a new one, and saving changes passed as an update
 * request.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    public interface IFloorPlanService
    {
        IEnumerable<FloorPlan> GetFloorPlans();
        void Save(FloorPlanUpdateRequest request);
        FloorPlan CreateFloorPlan();
    }
}
