/*
 * Declares the contract for reading and changing price lists and their items. It covers listing
 * and fetching lists, querying item prices by list, product group or product ids, and saving,
 * updating and deleting lists and items. It also links price lists to customers and cash
 * registers. Ids are typed as object, so this contract does not fix their key type.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Services
{
    public interface IPriceListService
    {
        IEnumerable<PriceList> GetPriceLists();

        IEnumerable<PriceListItem> GetProductsPrices();

        IEnumerable<PriceListItem> GetProductsPrices(object productGroupId);

        IEnumerable<PriceListItem> GetItems(object id);

        IEnumerable<PriceListItem> GetItems(object priceListId, object productGroupId);

        /// <summary>
        /// Takes a whole set of product ids for one price list in a single call.
        /// </summary>
        IEnumerable<PriceListItem> GetItemsByProductIds(object priceListId, IEnumerable<object> productId);

        PriceList GetPriceList(object id);

        void Save(PriceList priceList);

        void Delete(object id);

        void UpdateProductPrices(IEnumerable<Product> products);

        /// <summary>
        /// Saves an item under the list named by priceListId, since the item alone does not name
        /// its list here.
        /// </summary>
        void Save(PriceListItem item, object priceListId);

        void Update(PriceListItem item);

        void Save(PriceListSelection selection);

        IEnumerable<PriceListItemExtended> GetProductPrices(object productId);

        /// <summary>
        /// Chooses a list from a cash register rather than from an id.
        /// </summary>
        PriceList GetActivePriceList(CashRegister cashRegister);

        PriceList GetCustomerPriceList(object customerId);

        void SaveCustomerPriceList(Customer customer, PriceList priceList);

        PriceListItemExtended GetProductPriceForCustomer(object customerId, object productId);

        void Delete(PriceListItem item);

        void DeleteAll(PriceListItem item);
    }
}
