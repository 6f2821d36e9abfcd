/*
 * Edits which print stations are assigned to one product, building on
 * AssignablePrintStationsViewModelBase for Items and LoadPrintStations. Setting Product loads its
 * assignments at once through GetAssignedStations, and Save writes Items back for the product's
 * Id, reporting failure with an error notification and a false return.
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
    using Brinevex.Pos.Core.Models;
    using Brinevex.Pos.ViewModels;
    using Brinevex.Common.Logging;
    using System;
    using Presentation;
    using Brinevex.Pos.Print.Stations.Models;
    using System.Linq;

    public class ProductPrintStationsViewModel : AssignablePrintStationsViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ProductPrintStationsViewModel>();

        private Product _product;

        public Product Product
        {
            get { return _product; }
            set
            {
                // Stored before LoadPrintStations runs, so the load sees the new product.
                _product = value;

                LoadPrintStations();
            }
        }

        public bool Save()
        {
            try
            {
                // The whole Items collection is sent for this product's Id; exceptions are logged,
                // shown and turned into false.
                Service.SaveProductPrintStations(Product.Id, Items);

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
            // A product without an Id has not been stored, so it gets an empty sequence; otherwise
            // its stations are sorted by Name.
            if (Product.Id != null)
            {
                return Service.GetProductPrintStations(Product.Id).OrderBy(x => x.Name);
            }

            return Enumerable.Empty<PrintStation>();
        }
    }
}
