/*
 * Declares the storage contract for price lists, their items, product prices and the price list
 * assigned to each customer, so callers read and change pricing data through one interface.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Persistence
{
    public interface IPriceListRepository
    {
        IEnumerable<PriceList> GetPriceLists();
        IEnumerable<PriceListItem> GetProductsPrices();
        IEnumerable<PriceListItem> GetProductsPrices(object productGroupId);
        /// <summary>
        /// Identifiers are typed as object throughout, so the contract does not fix the key type.
        /// </summary>
        IEnumerable<PriceListItem> GetItems(object id);
        IEnumerable<PriceListItem> GetItems(object priceListId, object productGroupId);
        PriceList GetPriceList(object id);
        void Insert(PriceList priceList);
        void Update(PriceList priceList);
        void Delete(object id);
        void UpdateProductPrices(IEnumerable<Product> products);
        void UpdateProductPrices(Product product);
        void Update(PriceListItem item);
        /// <summary>
        /// The owning price list is passed separately from the item.
        /// </summary>
        void Insert(PriceListItem item, object priceListId);
        IEnumerable<PriceListItemExtended> GetProductPrices(object productId);
        void Save(PriceListSelection selection);
        /// <summary>
        /// The active price list is looked up per cash register.
        /// </summary>
        PriceList GetActivePriceList(CashRegister cashRegister);
        PriceList GetCustomerPriceList(object customerId);
        void SaveCustomerPriceList(object customerId, object priceListId);
        IEnumerable<PriceListItem> GetItemsByProductIds(object priceListId, IEnumerable<object> productIds);
        PriceListItemExtended GetProductPriceForCustomer(object customerId, object productId);
        void Delete(PriceListItem item);
        /// <summary>
        /// Takes a product id, not a price list id.
        /// </summary>
        void DeleteAll(object productId);
    }
}
