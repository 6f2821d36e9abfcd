/*
 * Applies a stock document's item quantities to warehouse stock when the document type moves
 * stock. Each saved, non-service item gets a signed change: negative for Out, positive otherwise.
 * Inventory counts subtract the expected quantity from that change. An update applies only the
 * difference from the stored item, and a delete reverses the change. When updating, items removed
 * from the document are then reverted. The workflow always moves on to the next transition.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Linq;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class UpdateStockQuantitiesTask : DocumentTaskBase
    {
        public override void Execute()
        {
            var stockService = BrinevexContainer.Resolve<IStockService>();
            
            // With no IStockService or a direction of None, no stock changes and the task only
            // transitions.
            if(stockService != null && Document.DocumentType.StockDirection != StockDirection.None)
            {
                var newQuantity = 0m;

                // Items without an Id and service products are skipped.
                foreach(var item in Document.Items.Where(x => x.Id != null && !x.Product.IsService))
                {
                    var baseQuantity = item.UOMQuantity;

                    // Out negates: an Out document with 3 units gives -3, an In document gives +3.
                    newQuantity = baseQuantity * (Document.DocumentType.StockDirection == StockDirection.Out ? -1 : 1);

                    if (Document.IsInventoryCount)
                    {
                        // For an inventory count with 10 counted and 8 expected on an In document,
                        // the change is 10 - 8 = 2.
                        newQuantity -= item.ExpectedQuantity;
                    }

                    switch (Context.Action)
                    {
                        case WorkflowAction.Update:
                            // On edit, calculate quantity to add/remove only for changed items.
                            // Find existing item and calculate difference
                            var existing = ExistingDocument.Items.FirstOrDefault(x => x.Id.Equals(item.Id));

                            if (existing != null)
                            {
                                if (!Document.IsInventoryCount)
                                {
                                    // Example: an Out line changed from 5 to 3 gives -3 - (-5) =
                                    // +2, so two units return to stock.
                                    newQuantity -= existing.UOMQuantity * (Document.DocumentType.StockDirection == StockDirection.Out ? -1 : 1);
                                }
                                else
                                {
                                    // Calculate based on item delivered quantity
                                    newQuantity = (item.UOMQuantity - existing.UOMQuantity) * (Document.DocumentType.StockDirection == StockDirection.Out ? -1 : 1);
                                }
                            }

                            break;
                        case WorkflowAction.Delete:
                            // On delete transaction, revert current item quantity to stock
                            newQuantity = -newQuantity;
                            break;
                    }

                    // Zero changes, for example an unchanged line on update, cause no service
                    // call.
                    if(newQuantity != 0)
                    {
                        stockService.UpdateStockQuantity(item.Product, Document.Warehouse, newQuantity);
                    }
                }

                // Update deleted items
                if (Context.Action == WorkflowAction.Update && ExistingDocument.Items.Count > 0)
                {
                    var newItems = Document.Items;

                    foreach (var existingItem in ExistingDocument.Items.Where(x => !x.Product.IsService && !newItems.Any(i => x.Id.Equals(i.Id))))
                    {
                        // Calculate quantity to revert to stock
                        newQuantity = existingItem.UOMQuantity * (Document.DocumentType.StockDirection == StockDirection.Out ? 1 : -1);

                        if (Document.IsInventoryCount)
                        {
                            // For inventory counts the expected quantity is added back, mirroring
                            // the subtraction applied when the line was counted.
                            newQuantity += existingItem.ExpectedQuantity;
                        }

                        stockService.UpdateStockQuantity(existingItem.Product, Document.Warehouse, newQuantity);
                    }
                }

            }

            ChooseTransition();
        }
    }
}
