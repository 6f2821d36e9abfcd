/*
 * Edits which print stations are assigned to one product group, building on
 * AssignablePrintStationsViewModelBase for Items and LoadPrintStations. Assigning ProductGroup
 * immediately calls LoadPrintStations, and GetAssignedStations supplies the group's current
 * assignments from IPrintStationService. Save sends Items for the group's Id to the service and
 * reports failure with an error notification and a false return.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Print.Stations.Management.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Brinevex.Modularity.Infrastructure;
    using Brinevex.Modularity.Infrastructure.Events;
    using Brinevex.Pos.Core.Models;
    using Brinevex.Pos.Print.Stations.Models;
    using Brinevex.Common.Logging;
    using Brinevex.Pos.ViewModels;
    using System;
    using System.Collections.Generic;

    public class ProductGroupPrintStationsViewModel : AssignablePrintStationsViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ProductPrintStationsViewModel>();

        private ProductGroup _productGroup;

        public ProductGroup ProductGroup
        {
            get { return _productGroup; }
            set
            {
                // Stored before LoadPrintStations runs, so anything read during the load already
                // refers to the new group.
                _productGroup = value;

                LoadPrintStations();
            }
        }

        public bool Save()
        {
            try
            {
                // The whole Items collection is passed for this group's Id; any exception is
                // logged, shown and turned into false.
                Service.SaveProductGroupPrintStations(ProductGroup.Id, Items);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }

            return false;
        }

        internal override IEnumerable<PrintStation> GetAssignedStations()
        {
            // A group without an Id has not been stored, so the service is not queried and an
            // empty sequence is returned; otherwise the stations come back sorted by Name.
            if (ProductGroup.Id != null)
            {
                return Service.GetProductGroupPrintStations(ProductGroup.Id).OrderBy(x => x.Name);
            }

            return Enumerable.Empty<PrintStation>();
        }
    }
}
