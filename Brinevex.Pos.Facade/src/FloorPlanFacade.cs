/*
 * Exposes floor plan listing, creation and saving through an IFloorPlanService that is resolved
 * from BrinevexContainer on first use and then kept in a field for the facade's lifetime.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade
{
    public class FloorPlanFacade : Singleton<FloorPlanFacade>
    {
        private IFloorPlanService _floorPlanService;

        public IFloorPlanService FloorPlanService
        {
            get
            {
                // Resolution waits until a caller first needs the service, so the container need
                // not hold it when the facade is built.
                if(_floorPlanService == null)
                {
                    _floorPlanService = BrinevexContainer.Resolve<IFloorPlanService>();
                }

                return _floorPlanService;
            }
        }

        public IEnumerable<FloorPlan> GetFloorPlans() => FloorPlanService.GetFloorPlans();

        public void Save(FloorPlanUpdateRequest request) => FloorPlanService.Save(request);

        public FloorPlan CreateFloorPlan() => FloorPlanService.CreateFloorPlan();
    }
}
