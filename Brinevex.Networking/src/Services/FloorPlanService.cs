/*
 * Serves floor plans for the facade's floor plan interface. New plans are built in memory with the
 * name "Untitled", while listing and saving go through one repository that the service creates for
 * itself.
 */
using Brinevex.Networking.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;

namespace Brinevex.Networking.Services
{
    public class FloorPlanService : IFloorPlanService
    {
        private readonly FloorPlanRepository floorPlanRepository = new FloorPlanRepository();

        public FloorPlan CreateFloorPlan()
        {
            // The plan is not stored until a save request reaches the repository.
            return new FloorPlan { Name = "Untitled" };
        }

        public IEnumerable<FloorPlan> GetFloorPlans()
        {
            return floorPlanRepository.All();
        }

        public void Save(FloorPlanUpdateRequest request)
        {
            floorPlanRepository.Save(request);
        }
    }
}
