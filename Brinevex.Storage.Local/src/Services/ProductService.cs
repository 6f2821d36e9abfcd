/*
 * Product, product group, tax and VAT rate storage for the point-of-sale on a local SQLite file,
 * split over four repositories. Save methods insert when the key is null and update otherwise.
 * Deletes turn SQLite constraint errors into DataViolationException. The product tree is built in
 * two steps: the repository loads the group hierarchy, then fills it with products. Two import
 * paths exist. One inserts new taxes and groups before a product list is stored. The other matches
 * an incoming group tree against stored products by code or name, reusing stored taxes of equal
 * rate, and counts created and updated products.
 */
using Brinevex.Common;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Storage.Local.Services
{
    public class ProductService : LocalService, IProductService
    {
        private ProductGroupRepository productGroupRepository;
        private ProductRepository productRepository;
        private TaxRepository taxRateRepository;
        private VATRateRepository vatRateRepository;

        public ProductService() : base()
        {
            InitializeRepositories();
        }

        public ProductService(string dataFile) : base(dataFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            this.productGroupRepository = InitializeRepository<ProductGroupRepository>();
            this.productRepository = InitializeRepository<ProductRepository>();
            this.taxRateRepository = InitializeRepository<TaxRepository>();
            this.vatRateRepository = InitializeRepository<VATRateRepository>();
        }

        /// <summary>
        /// Groups are loaded first, then products are placed into them, either all products or only
        /// enabled ones. The root's stored name is then replaced by the translated
        /// "Order.Items.Start" label.
        /// </summary>
        private ProductGroup GetRootGroup(bool includeDisabledProducts, ProductSort productSort)
        {
            // First fetch all groups in hierarchy
            var groups = productGroupRepository.GetRootGroupWithChildren();

            ProductGroup result = null;

            // Get items recursively in all groups
            if (includeDisabledProducts)
                result = productRepository.GetRootGroup(groups, productSort);
            else
                result = productRepository.GetRootGroupWithEnabledProducts(groups, productSort);

            result.Name = TranslationService.GetTranslation("Order.Items.Start");

            return result;
        }

        /// <summary>
        /// Walks an incoming item tree, giving each product the Id of a matching stored product, or
        /// null when it is new. The walk updates the created and updated counters in result. It
        /// also swaps each product tax for an equal-rate tax from taxRates, so repeated rates share
        /// one Tax object.
        /// </summary>
        private void CheckExistingItemId(PosItem item, List<Tax> taxRates, ProductsImportResult result)
        {
            if (item is ProductGroup)
            {
                // OrderByDescending on a bool puts subgroups before products within each group.
                foreach (var child in ((ProductGroup)item).Items.OrderByDescending(x => x.IsGroup))
                {
                    CheckExistingItemId(child, taxRates, result);
                }
            }
            else
            {
                object itemId = null;

                var product = item as Product;

                // Code is unique, search for it first
                if (!string.IsNullOrEmpty(product.Code))
                {
                    // Code is tried first; name is the fallback when the code is empty or matches
                    // nothing.
                    itemId = productRepository.GetIdByCode(product.Code);
                }

                // Find by name
                if (itemId == null)
                {
                    itemId = productRepository.GetIdByName(product.Name);
                }

                item.Id = itemId;

                if (itemId == null)//If id is null, then it's new product
                    result.NumberOfCreatedProducts++;
                else
                    result.NumberOfUpdatedProducts++;

                // Update taxes
                for (int i = 0; i < product.Taxes.Count; i++)
                {
                    var tax = product.Taxes[i];

                    // RateEquals compares rates, so a tax matches a stored one of equal rate
                    // whatever its Id.
                    var existingTax = taxRates.FirstOrDefault(x => x.RateEquals(tax));

                    // Try to identify existing tax and use it instead
                    if (existingTax == null)
                    {
                        existingTax = tax;
                        // A tax with no equal-rate match gets its Id cleared and joins the list.
                        // Later products with that rate then reuse this same object instead of
                        // adding a duplicate.
                        existingTax.Id = null;

                        taxRates.Add(existingTax);
                    }
                    else
                    {
                        product.Taxes[i] = existingTax;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first over all descendants: each child id is yielded, then that child's own
        /// descendants, with one repository query per group visited. Example: a group with children
        /// A and B, where A has child C, yields A, C, B.
        /// </summary>
        private IEnumerable<long> GetChildGroupIds(object uid)
        {
            foreach (var id in productGroupRepository.GetChildGroupIds(uid))
            {
                yield return id;

                foreach (var child in GetChildGroupIds(id))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Inserts the group and parents to which this item belongs
        /// </summary>
        /// <param name="group">Group item.</param>
        private void InsertGroupAndParents(ProductGroup group)
        {
            // Insert parent first
            var parent = group.Group;

            // The recursion stops at a parent that is null or already has an Id. Parents are
            // inserted before their children.
            if (parent != null && parent.Id == null)
            {
                // Set parent rank
                parent.Rank = group.Rank;

                InsertGroupAndParents(parent);
            }

            productGroupRepository.Insert(group);
        }

        public IEnumerable<Product> GetFiscalPrinterProducts()
        {
            return productRepository.GetFiscalProducts();
        }

        public IEnumerable<MeasurementUnit> GetMeasurementUnits()
        {
            return this.productRepository.GetMeasurementUnits();
        }

        public IEnumerable<Package> GetPackages()
        {
            return null;
        }

        public ProductGroup GetRootGroup()
        {
            return this.GetRootGroup(true, ProductSort.Name);
        }

        public ProductGroup GetRootGroup(ProductSort productSort)
        {
            return this.GetRootGroup(true, productSort);
        }

        public ProductGroup GetRootGroupWithEnabledProducts()
        {
            return this.GetRootGroup(false, ProductSort.Name);
        }

        public ProductGroup GetRootGroupWithEnabledProducts(ProductSort productSort)
        {
            return this.GetRootGroup(false, productSort);
        }

        public void OnFiscalItemDeleted(Product product)
        {
            productRepository.DeleteFiscalItem(product);
        }

        public void OnFiscalItemProgrammed(Product product)
        {
            this.productRepository.InsertFiscalItem(product);
        }

        public void OnFiscalItemsDeleted()
        {
            productRepository.DeleteFiscalItems();
        }

        public void SetAveragePrice(Warehouse warehouse, Product product, DateTime date, decimal price)
        {
        }

        public IEnumerable<Product> GetProducts()
        {
            return productRepository.All();
        }

        /// <summary>
        /// Runs lazily, including the Id check. A group without an Id yields every product.
        /// Otherwise it yields the group's own products, then those of each descendant group in
        /// GetChildGroupIds order.
        /// </summary>
        public IEnumerable<Product> GetProducts(ProductGroup group)
        {
            if (group.Id == null)
            {
                foreach (var p in GetProducts())
                    yield return p;
            }
            else
            {
                foreach (var product in productRepository.GetProductsByGroupId(group.Id))
                {
                    yield return product;
                }

                // Get items from child group
                foreach (var groupId in GetChildGroupIds(group.Id))
                {
                    foreach (var product in productRepository.GetProductsByGroupId(groupId))
                    {
                        yield return product;
                    }
                }
            }
        }

        public IEnumerable<ProductGroup> GetProductGroups()
        {
            return productGroupRepository.All();
        }

        public Product GetProduct(object uid)
        {
            return this.productRepository.GetById(uid);
        }

        public Product GetProductByCode(string code)
        {
            return this.productRepository.GetByCode(code);
        }

        public IEnumerable<Tax> GetTaxes()
        {
            return this.taxRateRepository.All();
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.productGroupRepository.Dispose();
            this.productRepository.Dispose();
            this.taxRateRepository.Dispose();
        }

        public void Save(Product product)
        {
            if (product.Id == null)
                this.productRepository.Insert(product);
            else
                this.productRepository.Update(product);
        }

        public void Delete(Product product)
        {
            try
            {
                productRepository.Delete(product.Id);
            }
            catch (SQLiteException ex)
            {
                // Only a constraint failure, such as rows still referring to this product, becomes
                // DataViolationException. Other errors are rethrown.
                if (ex.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    throw new DataViolationException();
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetNextCode()
        {
            return this.productRepository.GetNextCode();
        }

        public void Delete(ProductGroup productGroup)
        {
            try
            {
                this.productGroupRepository.Delete(productGroup.Id);
            }
            catch (SQLiteException ex)
            {
                // A constraint failure, for example a group still referenced by other rows, is
                // reported as DataViolationException.
                if (ex.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    throw new DataViolationException();
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Save(ProductGroup group)
        {
            if (group.Id == null)
                this.productGroupRepository.Insert(group);
            else
                this.productGroupRepository.Update(group);
        }

        public void DeleteTax(Tax tax)
        {
            this.taxRateRepository.Delete(tax.Id);
        }

        public IEnumerable<VATRate> GetVATRates()
        {
            return this.vatRateRepository.All();
        }

        public VATRate GetVATRate(object uid)
        {
            return this.vatRateRepository.GetById(uid);
        }

        public void SaveVATRate(VATRate rate)
        {
            // VAT rates are keyed by Uid rather than Id, so Uid decides insert or update.
            if (rate.Uid == null)
                this.vatRateRepository.Insert(rate);
            else
                this.vatRateRepository.Update(rate);
        }

        public void DeleteVATRate(VATRate rate)
        {
            this.vatRateRepository.Delete(rate.Uid);
        }

        public void SaveTax(Tax tax)
        {
            if (tax.Id == null)
                this.taxRateRepository.Insert(tax);
            else
                this.taxRateRepository.Update(tax);
        }

        public Tax GetTax(object id)
        {
            return this.taxRateRepository.GetById(id);
        }

        /// <summary>
        /// Order matters. Unsaved taxes and groups are inserted before the product rows that refer
        /// to them.
        /// </summary>
        public ProductsImportResult Import(IEnumerable<Product> products)
        {
            // Import new taxes from imported products
            foreach (var tax in products.SelectMany(x => x.Taxes).Where(x => x.Id == null).Distinct())
            {
                this.taxRateRepository.Insert(tax);
            }

            // Get max product group rank
            var rank = this.GetMaxProductGroupRank();

            // Insert new groups from imported products
            foreach (var group in products.Where(x => x.Group != null && x.Group.Id == null).Select(x => x.Group))
            {
                // When stored groups have ranks, each new group gets one more than the current
                // maximum. Example: a maximum of 7 gives every new group rank 8. At 0 the imported
                // ranks are kept.
                if(rank > 0)
                {
                    group.Rank = rank + 1;
                }

                this.InsertGroupAndParents(group);
            }

            return this.productRepository.Import(products);
        }

        public ProductsImportResult Import(ProductGroup group)
        {
            // Tax rates are loaded once and extended in place by CheckExistingItemId as new rates
            // are met.
            var taxrates = this.taxRateRepository.All().ToList();

            var importResult = new ProductsImportResult();

            // Only the children of the passed group are matched. The group itself is not checked.
            foreach (var item in group.Items)
            {
                CheckExistingItemId(item, taxrates, importResult);
            }

            this.productRepository.Import(group);

            // The counts come from the Id matching above, not from the repository import.
            return importResult;
        }

        public ProductGroup GetProductGroup(object id)
        {
            return this.productGroupRepository.GetById(id);
        }

        public object GetProductIdByCode(string code)
        {
            return this.productRepository.GetIdByCode(code);
        }

        public object GetProductIdByBarcode(string barcode)
        {
            return this.productRepository.GetIdByBarcode(barcode);
        }

        public int GetLastProductId()
        {
            return this.productRepository.GetLastProductId();
        }

        public int GetLastProductGroupId()
        {
            return this.productGroupRepository.GetLastProductGroupId();
        }

        public bool HasProducts()
        {
            return this.productRepository.HasProducts();
        }

        public void SetProductGroup(Product product, ProductGroup productGroup)
        {
            this.productRepository.UpdateProductGroup(product, productGroup);
        }

        public void UpdateVisualAppearance(PosItem item)
        {
            // Anything that is not a Product is cast to ProductGroup, so any other PosItem type
            // throws InvalidCastException.
            if (item is Product)
                this.productRepository.SetColorAndImage((Product)item);
            else
                this.productGroupRepository.SetColorAndImage((ProductGroup)item);
        }

        public void UpdatePricesAndMarkup(Product product)
        {
            this.productRepository.UpdatePricesAndMarkup(product);
        }

        public void ReplaceTax(Tax oldTax, Tax newTax)
        {
            try
            {
                this.productRepository.ReplaceTax(oldTax, newTax);
            }
            catch (SQLiteException ex)
            {
                // A constraint failure here is reported as a duplicate tax on a product.
                if (ex.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    throw new DataViolationException("Cannot set duplicate taxes on product.");
                }
                else
                {
                    throw ex;
                }
            }
            catch
            {
                throw;
            }
        }

        public void UpdateLastPurchasePrice(object id, decimal price)
        {
            this.productRepository.UpdateLastPurchasePrice(id, price);
        }

        public void SetProductRank(object productId, int rank)
        {
            this.productRepository.SetProductRank(productId, rank);
        }

        public void SetProductGroupRank(object productGroupId, int rank)
        {
            this.productRepository.SetProductGroupRank(productGroupId, rank);
        }

        public int GetMaxProductRank()
        {
            return this.productRepository.GetMaxRank();
        }

        public int GetMaxProductGroupRank()
        {
            return this.productGroupRepository.GetMaxRank();
        }

        public void ResetRank()
        {
            // Both product ranks and group ranks are reset.
            this.productRepository.ResetRank();
            this.productGroupRepository.ResetRank();
        }

        public IEnumerable<ItemPath> GetProductGroupsPaths()
        {
            return this.productGroupRepository.GetProductGroupsPaths();
        }
    }
}
