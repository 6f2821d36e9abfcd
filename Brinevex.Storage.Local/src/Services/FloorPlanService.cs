/*
 * Lists and saves floor plans through one floor plan repository and creates new plans in memory.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using System.Collections.Generic;
namespace Brinevex.Storage.Local.Services
{
    public class FloorPlanService : LocalService, IFloorPlanService
    {
        private FloorPlanRepository floorPlanRepository;

        public FloorPlanService()
        {
            InitializeRepositories();
        }

        public FloorPlanService(string dataFile) : base(dataFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            floorPlanRepository = InitializeRepository<FloorPlanRepository>();
        }

        public FloorPlan CreateFloorPlan()
        {
            // Nothing is written here; the plan only gets its default name.
            return new FloorPlan { Name = "Untitled" };
        }

        public IEnumerable<FloorPlan> GetFloorPlans()
        {
            return floorPlanRepository.All();
        }

        /// <summary>
        /// The whole update request goes to the repository, which decides what to write.
        /// </summary>
        public void Save(FloorPlanUpdateRequest request)
        {
            floorPlanRepository.Save(request);
        }
    }
}
