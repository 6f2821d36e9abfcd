/*
 * Price list service that passes every call to the IPriceListRepository given at construction. Its
 * own decisions are few: whether a save inserts or updates, depending on a null Id, and which ids
 * it hands to the repository for customer assignment and for deleting a product's items.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Persistence;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Services.Impl
{
    /// <summary>
    /// Price lists kept by the edition's repository; an item or list with no Id is new.
    /// </summary>
    public class PriceListService : IPriceListService
    {
        /// <summary>
        /// Set once in the constructor; every member reads it, and no other state is kept.
        /// </summary>
        private readonly IPriceListRepository repository;

        public PriceListService(IPriceListRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<PriceList> GetPriceLists() => repository.GetPriceLists();

        public IEnumerable<PriceListItem> GetProductsPrices() => repository.GetProductsPrices();

        public IEnumerable<PriceListItem> GetProductsPrices(object productGroupId) => repository.GetProductsPrices(productGroupId);

        public IEnumerable<PriceListItem> GetItems(object id) => repository.GetItems(id);

        public IEnumerable<PriceListItem> GetItems(object priceListId, object productGroupId) => repository.GetItems(priceListId, productGroupId);

        public IEnumerable<PriceListItem> GetItemsByProductIds(object priceListId, IEnumerable<object> productId) => repository.GetItemsByProductIds(priceListId, productId);

        public PriceList GetPriceList(object id) => repository.GetPriceList(id);

        /// <summary>
        /// A list with a null Id goes to Insert, any other to Update, so an existing list must keep
        /// its Id before it is saved again.
        /// </summary>
        public void Save(PriceList priceList)
        {
            if (priceList.Id == null)
            {
                repository.Insert(priceList);
            }
            else
            {
                repository.Update(priceList);
            }
        }

        public void Delete(object id) => repository.Delete(id);

        public void UpdateProductPrices(IEnumerable<Product> products) => repository.UpdateProductPrices(products);

        /// <summary>
        /// The price list id is used only on insert, to attach a new item to its list; an update
        /// identifies the item by its own Id alone.
        /// </summary>
        public void Save(PriceListItem item, object priceListId)
        {
            if (item.Id == null)
            {
                repository.Insert(item, priceListId);
            }
            else
            {
                repository.Update(item);
            }
        }

        /// <summary>
        /// Unlike Save, this always updates, whatever the item's Id.
        /// </summary>
        public void Update(PriceListItem item) => repository.Update(item);

        public void Save(PriceListSelection selection) => repository.Save(selection);

        public IEnumerable<PriceListItemExtended> GetProductPrices(object productId) => repository.GetProductPrices(productId);

        public PriceList GetActivePriceList(CashRegister cashRegister) => repository.GetActivePriceList(cashRegister);

        public PriceList GetCustomerPriceList(object customerId) => repository.GetCustomerPriceList(customerId);

        /// <summary>
        /// A null price list is passed on as a null id; the customer must not be null, because its
        /// Id is read.
        /// </summary>
        public void SaveCustomerPriceList(Customer customer, PriceList priceList) => repository.SaveCustomerPriceList(customer.Id, priceList?.Id);

        public PriceListItemExtended GetProductPriceForCustomer(object customerId, object productId) => repository.GetProductPriceForCustomer(customerId, productId);

        public void Delete(PriceListItem item) => repository.Delete(item);

        /// <summary>
        /// Only the item's product Id reaches the repository, so item.Product must be set; the
        /// item's own Id and list are not passed.
        /// </summary>
        public void DeleteAll(PriceListItem item) => repository.DeleteAll(item.Product.Id);
    }
}
