/*
 * Prints receipt item lines that carry each product's maximum retail price (MRP).
 * PrintReceiptItems fetches the document's MRP list once through IMrpService and keys it by
 * product id. It then walks every item with nonzero quantity, adds the item to the payload's
 * running totals, prints the wrapped name from GetItemName, and hands an MRP-carrying item payload
 * to the base price-and-quantity printing.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Mrp.Services;
using Brinevex.Pos.Print.Helpers;
using Brinevex.Pos.ReceiptPrinter.Handlers;
using System;
using System.Linq;
using System.Text;

namespace Brinevex.Pos.Mrp.Handlers
{
    public class MrpEscPosReceiptPrinterHandler : EscPosReceiptPrinterHandler
    {
        public override int Rank => 100;

        protected override void PrintReceiptItems(PrintItemsPayload payload)
        {
            var mrpDictionary = BrinevexContainer.Resolve<IMrpService>().GetMaximumRetailPrices(payload.Document.Id).ToDictionary(x => x.ProductId, x => x.MaximumRetailPrice);

            // Print items
            foreach (var item in payload.Document.Items.Where(x => x.Quantity != 0))
            {
                // Every printed item's product must appear in the document's MRP list, because a
                // missing id makes the dictionary indexer throw KeyNotFoundException.
                var mrp = mrpDictionary[item.Product.Id];

                payload.ItemsTotal += item.Total * payload.Multiplier;
                payload.ItemsSubtotal += item.TotalBeforeTax * payload.Multiplier;
                // The pre-discount total takes the larger of the item's own pre-discount total and
                // MRP times quantity. For TotalBeforeDiscount 90, MRP 50 and quantity 2 it adds
                // 100, multiplied by payload.Multiplier.
                payload.ItemsTotalBeforeDiscount += (Math.Max(item.TotalBeforeDiscount, decimal.Multiply(mrp, item.Quantity))) * payload.Multiplier;

                var itemPayload = new MrpPrintItemPayload(item, mrp);

                payload.Buffer.AppendLine(PrintHelper.Wrap(payload.Printer, GetItemName(itemPayload)));
                PrintItemPriceAndQuantity(payload, itemPayload);
            }
        }

        /// <summary>
        /// Builds the name as "Name (codes) (label: price)". For taxes coded A, empty and B it
        /// appends " (A,B)", since empty codes are dropped. The MRP part appears only when the
        /// price is above zero.
        /// </summary>
        protected override string GetItemName(PrintItemPayload itemPayload)
        {
            var sb = new StringBuilder(itemPayload.Item.Product.Name);

            // Append tax codes
            if (itemPayload.Item.Product.Taxes.Any(x => !string.IsNullOrEmpty(x.Code)))
            {
                sb.Append(" (" + string.Join(",", itemPayload.Item.Product.Taxes.Where(x => !string.IsNullOrEmpty(x.Code)).Select(x => x.Code)) + ")");
            }

            // The cast expects every payload reaching here to be an MrpPrintItemPayload, as
            // PrintReceiptItems creates them; any other subtype throws InvalidCastException.
            if (((MrpPrintItemPayload)itemPayload).MaximumRetailPrice > 0)
            {
                sb.Append(" (" + TranslationService.GetTranslation("Mrp.Receipt.Labels.Mrp") + ": " + ToMoneyString(((MrpPrintItemPayload)itemPayload).MaximumRetailPrice) + ")");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Carries the item's MRP alongside the base item payload so that GetItemName can print it.
        /// </summary>
        protected class MrpPrintItemPayload : PrintItemPayload
        {
            public MrpPrintItemPayload(DocumentItem item, decimal maximumRetailPrice) : base(item)
            {
                MaximumRetailPrice = maximumRetailPrice;
            }

            public decimal MaximumRetailPrice { get; }
        }
    }
}
