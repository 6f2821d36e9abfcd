/*
 * Holds a chosen PriceList and an optional CashRegister as read-only values.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.PriceLists.Models
{
    public class PriceListSelection
    {
        private readonly PriceList priceList;
        private readonly CashRegister cashRegister;

        /// <summary>
        /// This form leaves CashRegister null, so readers must handle its absence.
        /// </summary>
        public PriceListSelection(PriceList priceList)
        {
            this.priceList = priceList;
        }

        /// <summary>
        /// Chains to the one-argument constructor so both forms set the price list the same way.
        /// </summary>
        public PriceListSelection(PriceList priceList, CashRegister cashRegister)
            : this(priceList)
        {
            this.cashRegister = cashRegister;
        }

        public PriceList PriceList
        {
            get
            {
                return this.priceList;
            }
        }

        public CashRegister CashRegister
        {
            get
            {
                return this.cashRegister;
            }
        }
    }
}
