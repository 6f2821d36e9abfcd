/*
 * Shows the current "Item" with its product name, quantity and price on the customer display. The
 * fiscal printer's two text lines are used only when no customer display service resolves; a
 * display that resolves but is disabled shows nothing. Display errors are logged rather than
 * thrown, so the workflow still moves on.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Reflection;
using Task = Brinevex.Workflow.Task;

namespace Brinevex.Pos.Common.Tasks
{
    public class DisplayItem : Task
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            OrderItem item = Context.GetVariable<OrderItem>("Item");

            var display = BrinevexContainer.Resolve<ICustomerDisplayService>();

            if (display != null)
            {
                if (display.IsEnabled)
                {
                    try
                    {
                        // The "0.#####" format drops trailing zeros and keeps up to five decimals,
                        // so 2 shows as "2x" and 1.5 as "1.5x". The price comes from
                        // GetPriceForDisplay.
                        display.Display(item.Product.Name, string.Format("{0}x {1}", item.Quantity.ToString("0.#####"), GetPriceForDisplay(item).ToString(StringFormatExtension.MoneyFormat)));
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
            else
            {
                var fiscalPrinterService = BrinevexContainer.Resolve<IFiscalPrinterService>();
                if (fiscalPrinterService != null)
                {
                    if (fiscalPrinterService.IsPrinterEnabled)
                    {
                        try
                        {
                            fiscalPrinterService.DisplayTextTop(item.Product.Name);
                            // Unlike the customer display, this line shows the raw item price and
                            // the quantity's default decimal text.
                            fiscalPrinterService.DisplayTextBottom(string.Format("{0}x {1}", item.Quantity, item.Price.ToString(StringFormatExtension.MoneyFormat)));
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                }

            }

            ChooseTransition();
        }

        /// <summary>
        /// When prices are not tax inclusive, subtracts the tax amount that the tax handler
        /// computes for the item's taxes. For example, a price of 12.10 with a returned tax of 2.10
        /// shows 10.00. Otherwise the price is returned as it is.
        /// </summary>
        private decimal GetPriceForDisplay(OrderItem item)
        {
            if (!ApplicationData.Instance.UseTaxInclusiveSalesPrice)
            {
                return item.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(item.Price, item.Taxes);
            }
            
            return item.Price;
        }
    }
}
