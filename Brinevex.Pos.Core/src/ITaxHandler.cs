/*
 * Tax calculation contract at three levels: a bare price against taxes, a single taxable item, and
 * a taxable document with its items. The document-level methods take the whole item list along
 * with the document, not only the one item in question.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface ITaxHandler
    {
        decimal GetTaxAmount(decimal price, IEnumerable<Tax> taxes);
        decimal GetTaxAmount(ITaxable document, IEnumerable<ITaxableItem> items, ITaxableItem item, Tax tax);
        decimal GetPriceAfterTax(decimal basePrice, TaxList taxList);
        decimal GetPriceAfterTaxAndDiscount(ITaxableItem item);
        decimal GetTotalBeforeTaxAfterDiscount(ITaxableItem item);
        decimal GetItemTotalAfterCartDiscount(ITaxable taxable, IEnumerable<ITaxableItem> items, ITaxableItem item);
        decimal GetTotal(ITaxable taxable, IEnumerable<ITaxableItem> items);

        TaxSummary GetSummary(ITaxable taxable,
            IEnumerable<ITaxableItem> items);
    }
}
