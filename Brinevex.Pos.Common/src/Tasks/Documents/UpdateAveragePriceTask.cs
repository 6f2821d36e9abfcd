/*
 * Records an average price for the document's manufactured items. Each one with a positive price
 * is set through ProductFacade, using the document type's warehouse, the document date and the
 * item price.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class UpdateAveragePriceTask : DocumentTaskBase
    {
        public override void Execute()
        {
            // Items with a zero or negative price, or not manufactured, are left out.
            Document.Items
                .Where(x => x.Price > 0
                && x.IsManufactured)
                .ToList().ForEach(item =>
                {
                    Singleton<ProductFacade>.Instance.SetAveragePrice(Document.DocumentType.Warehouse, item.Product, Document.Date, item.Price);
                });

            ChooseTransition();
        }
    }
}
