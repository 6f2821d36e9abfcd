using Brinevex.Common.Text;
using Brinevex.Data.Exceptions;
using Brinevex.Networking.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Networking.Services
{
    public class ProductService : IProductService
    {
        private ProductGroupRepository productGroupRepository = new ProductGroupRepository();
        private ProductRepository productRepository = new ProductRepository();
        private TaxRepository taxRepository = new TaxRepository();

        /// <summary>
        /// Gets the root group.
        /// </summary>
        /// <param name="includeDisabledProducts">if set to <c>true</c> [include disabled products].</param>
        /// <param name="productSort">The product sort.</param>
        /// <returns>ProductGroup.</returns>
        private ProductGroup GetRootGroup(bool includeDisabledProducts, ProductSort productSort)
        {
            // The group tree is loaded first, then products are attached to it by one of two
            // repository calls depending on whether disabled products are wanted.
            var productGroup = productGroupRepository.GetRootGroupWithChildren();

            var root = includeDisabledProducts ? productRepository.GetRootGroup(productGroup, productSort) : productRepository.GetRootGroupWithEnabledProducts(productGroup, productSort);

            // The root is renamed to the translated start label shown on the sales screen,
            // whatever name it has in storage.
            root.Name = TranslationService.GetTranslation("Order.Items.Start");

            return root;
        }

        private void AddGroups(ProductGroup group, IEnumerable<ProductGroup> groups)
        {
            // Only direct children of the given group are added at each level; recursion then adds
            // their children. Groups without a parent id are skipped here.
            foreach (var item in groups.Where(x => x.Group?.Id != null && x.Group.Id.Equals(group.Id)))
            {
                group.Add(item);

                AddGroups(item, groups);
            }
        }

        /// <summary>
        /// Checks the existing item identifier.
        /// Used when importing products.
        /// Overwrite product id if same code or name is found.
        /// This is used only when importing them manually.
        /// When products are downloaded from the server their action codes handles this.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="taxRates">The tax rates.</param>
        private void CheckExistingItemId(PosItem item, List<Tax> taxRates, ProductsImportResult result)
        {
            if (item is ProductGroup)
            {
                // Groups are visited before products at each level (true sorts first), so nested
                // groups are matched before sibling products are counted.
                foreach (var child in (item as ProductGroup).Items.OrderByDescending(x => x.IsGroup))
                {
                    CheckExistingItemId(child, taxRates, result);
                }

                return;
            }

            // Matching order is code first, then name, so a product with a known code is never
            // matched by name even if another product has the same name.
            object itemId = null;
            var product = item as Product;

            if (!string.IsNullOrEmpty(product.Code))
            {
                itemId = productRepository.GetIdByCode(product.Code);
            }

            if (itemId == null)
            {
                itemId = productRepository.GetIdByName(product.Name);
            }

            // Setting the id to null marks the product as new; a found id makes the import
            // overwrite the stored product.
            item.Id = itemId;

            if (itemId == null)
            {
                result.NumberOfCreatedProducts += 1;
            }
            else
            {
                result.NumberOfUpdatedProducts += 1;
            }
            

            // Process taxes
            for (int i = 0; i < product.Taxes.Count; i++)
            {
                var tax = product.Taxes[i];
                var existing = taxRates.FirstOrDefault(x => x.RateEquals(tax));

                if (existing == null)
                {
                    existing = tax;
                    existing.Id = null;
                    taxRates.Add(existing);
                }
                else
                {
                    product.Taxes[i] = existing;
                }
            }
        }

        private void InsertGroupAndParents(ProductGroup group)
        {
            var parent = group.Group;

            // Only unsaved parents are walked, and each takes the child's rank, so a new chain of
            // groups shares one rank. Recursion stops at the first parent that already has an id
            // or at the top of the tree.
            if (parent != null && parent.Id == null)
            {
                parent.Rank = group.Rank;

                InsertGroupAndParents(parent);
            }

            productGroupRepository.Insert(group);
        }

        /// <summary>
        /// Returns every descendant group id, depth first: each child id is followed at once by its
        /// own descendants. Ids are read lazily as the caller enumerates.
        /// </summary>
        private IEnumerable<long> GetChildGroupIds(object uid)
        {
            foreach (var id in productGroupRepository.GetChildGroupIds(uid))
            {
                yield return id;

                foreach (var item in GetChildGroupIds(id))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets the product group root.
        /// </summary>
        /// <returns>ProductGroup instance.</returns>
        public ProductGroup GetRootGroup()
        {
            return GetRootGroup(true, ProductSort.Name);
        }

        public ProductGroup GetRootGroup(ProductSort productSort)
        {
            return GetRootGroup(true, productSort);
        }

        /// <summary>
        /// Gets the product group root but includes only enabled products.
        /// </summary>
        /// <returns>ProductGroup instance.</returns>
        public ProductGroup GetRootGroupWithEnabledProducts()
        {
            return GetRootGroup(false, ProductSort.Name);
        }

        public ProductGroup GetRootGroupWithEnabledProducts(ProductSort productSort)
        {
            return GetRootGroup(false, productSort);
        }

        /// <summary>
        /// Gets the available measurement units.
        /// </summary>
        /// <remarks>
        /// Not implemented within the cloud version.
        /// </remarks>
        /// <returns>IEnumerable<MeasurementUnit>.</returns>
        [Obsolete("Measurement units are not used")]
        public IEnumerable<MeasurementUnit> GetMeasurementUnits() 
        {
            return new MeasurementUnit[0];
        }

        /// <summary>
        /// Gets the tax rate.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>TaxRate.</returns>
        public Tax GetTax(object id)
        {
            return taxRepository.GetById(id);
        }

        // Pro keeps its VAT rates as its taxes.
        public IEnumerable<VATRate> GetVATRates()
        {
            return GetTaxes().Select(ToVATRate).ToList();
        }

        public VATRate GetVATRate(object uid)
        {
            var tax = GetTax(uid);

            return tax == null ? null : ToVATRate(tax);
        }

        public void SaveVATRate(VATRate rate)
        {
            var tax = rate.Uid == null ? new Tax { IsEnabled = true } : GetTax(rate.Uid);

            tax.Name = rate.Name;
            tax.Code = rate.Code;
            tax.Rate = rate.Rate;
            SaveTax(tax);

            rate.Uid = tax.Id;
        }

        public void DeleteVATRate(VATRate rate)
        {
            taxRepository.Delete(rate.Uid);
        }

        private static VATRate ToVATRate(Tax tax) => new VATRate { Uid = tax.Id, Name = tax.Name, Code = tax.Code, Rate = tax.Rate };

        /// <summary>
        /// Imports product instances to database.
        /// </summary>
        /// <param name="products">Products to import.</param>
        public ProductsImportResult Import(IEnumerable<Product> products)
        {
            // Only taxes without an id are new; Distinct removes repeats by the equality Tax
            // defines, so a rate object shared by several products is inserted once.
            var taxes = products.SelectMany(x => x.Taxes).Where(x => x.Id == null).Distinct();

            foreach (var item in taxes)
            {
                taxRepository.Insert(item);
            }


            int maxProductGroupRank = GetMaxProductGroupRank();

            // Groups that are not yet stored get a rank one past the current maximum so imported
            // groups sort after existing ones. With a maximum of 7 each new group gets rank 8;
            // when the maximum is 0 the rank already on the group is kept.
            foreach (var item in products.Where(x => x.Group != null && x.Group.Id == null).Select(x => x.Group))
            {
                if (maxProductGroupRank > 0)
                {
                    item.Rank = maxProductGroupRank + 1;
                }

                // A group's unsaved parents are inserted first, so every parent has an id before
                // its child is written.
                InsertGroupAndParents(item);
            }

            return productRepository.Import(products);
        }

        public ProductsImportResult Import(ProductGroup group)
        {
            // All stored taxes are loaded once and extended in memory while the tree is walked, so
            // rate matching covers both stored and newly seen taxes.
            var taxes = taxRepository.All().ToList();
            var result = new ProductsImportResult();

            // Ids and the created and updated counts are settled for the whole tree before
            // anything is written.
            foreach (var item in group.Items)
            {
                CheckExistingItemId(item, taxes, result);
            }

            productRepository.Import(group);

            return result;
        }

        public void UpdateVisualAppearance(PosItem item)
        {
            // Products and groups keep colour and image in separate stores. Any item that is not a
            // Product is treated as a ProductGroup.
            if (item is Product)
            {
                // Update local
                productRepository.SetColorAndImage(item as Product);

                return;
            }

            productGroupRepository.SetColorAndImage(item as ProductGroup);
        }

        /// <summary>
        /// Deletes the tax rate.
        /// </summary>
        /// <param name="vatRate">The vat rate.</param>
        public void DeleteTax(Tax vatRate)
        {
            taxRepository.Delete(vatRate.Id);
        }

        /// <summary>
        /// Saves the tax rate.
        /// </summary>
        /// <param name="vatRate">The vat rate.</param>
        public void SaveTax(Tax vatRate)
        {
            // A tax without an id is new and is inserted; any other is updated in place.
            if (vatRate.Id == null)
            {
                taxRepository.Insert(vatRate);
            }
            else
            {
                taxRepository.Update(vatRate);
            }
        }

        /// <summary>
        /// Gets the next product code if automatic type is assigned.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetNextCode()
        {
            return productRepository.GetNextCode();
        }

        /// <summary>
        /// Packages are not kept in this database, as in the Lite storage.
        /// </summary>
        public IEnumerable<Package> GetPackages()
        {
            return null;
        }

        /// <summary>
        /// Average prices are kept by the moving average price module, as in the Lite storage.
        /// </summary>
        public void SetAveragePrice(Warehouse warehouse, Product product, DateTime date, decimal price)
        {
        }

        /// <summary>
        /// Enumerates all the products within the application database.
        /// </summary>
        /// <returns>Instance of IEnumerable<Product>, otherwise null.</returns>
        public IEnumerable<Product> GetProducts()
        {
            return productRepository.All();
        }

        /// <summary>
        /// Gets the products that belongs to the specified group.
        /// </summary>
        /// <param name="group">The <see cref="ProductGroup"/> instance to get the products from.</param>
        /// <returns></returns>
        public IEnumerable<Product> GetProducts(ProductGroup group)
        {
            // get all
            if (group.Id == null)
            {
                foreach (var item in GetProducts())
                {
                    yield return item;
                }
            }
            else
            {
                // get group items
                foreach (var item in productRepository.GetProductsByGroupId(group.Id))
                {
                    yield return item;
                }

                // get child groups
                var childIds = GetChildGroupIds(group.Id);

                foreach (var id in childIds)
                {
                    foreach (var item in productRepository.GetProductsByGroupId(id))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the product groups.
        /// </summary>
        /// <returns>IEnumerable<ProductGroup>.</returns>
        public IEnumerable<ProductGroup> GetProductGroups()
        {
            return productGroupRepository.All();
        }

        /// <summary>
        /// Gets the product by the specified identifier.
        /// </summary>
        /// <param name="uid">The product idenitifier.</param>
        /// <returns>An <see cref="Product"/> instance with the specified identifier.</returns>
        public Product GetProduct(object uid)
        {
            return productRepository.GetById(uid);
        }

        /// <summary>
        /// Deletes the specified product group instance.
        /// </summary>
        /// <param name="productGroup">Product group instance to delete.</param>
        public void Delete(ProductGroup productGroup)
        {
            try
            {
                productGroupRepository.Delete(productGroup.Id);
            }
            catch (DataConstraintException ex)
            {
                throw new DataViolationException(ex.Message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the tax rates.
        /// </summary>
        /// <returns>IEnumerable<Tax>.</returns>
        public IEnumerable<Tax> GetTaxes()
        {
            return taxRepository.All();
        }

        /// <summary>
        /// Adds or updates product instance.
        /// </summary>
        /// <param name="product">Product instance.</param>
        public void Save(Product product)
        {
            // A product without an id is new and is inserted; any other is updated in place.
            if (product.Id == null)
            {
                productRepository.Insert(product);
            }
            else
            {
                productRepository.Update(product);
            }
        }

        /// <summary>
        /// Deletes the specified product instance.
        /// </summary>
        /// <param name="product">Product instance to delete.</param>
        public void Delete(Product product)
        {
            try
            {
                productRepository.Delete(product.Id);
            }
            catch (DataConstraintException ex)
            {
                throw new DataViolationException(ex.Message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the product by the specified code.
        /// </summary>
        /// <param name="code">The product code.</param>
        /// <returns>Product instance.</returns>
        public Product GetProductByCode(string code)
        {
            return productRepository.GetByCode(code);
        }

        /// <summary>
        /// Adds or updates product group instance.
        /// </summary>
        /// <param name="productGroup">Product group instance.</param>
        public void Save(ProductGroup productGroup)
        {
            // A group without an id is new and is inserted; any other is updated in place.
            if (productGroup.Id == null)
            {
                productGroupRepository.Insert(productGroup);
            }
            else
            {
                productGroupRepository.Update(productGroup);
            }
        }

        /// <summary>
        /// Retrieves a product group instance by the defined id.
        /// </summary>
        /// <param name="id">Product group id.</param>
        public ProductGroup GetProductGroup(object id)
        {
            return productGroupRepository.GetById(id);
        }

        public int GetLastProductId()
        {
            return productRepository.GetLastProductId();
        }
        public int GetLastProductGroupId()
        {
            return productGroupRepository.GetLastProductGroupId();
        }

        /// <summary>
        /// Gets the product idenitifier from database by defined code.
        /// </summary>
        /// <param name="code">The product code.</param>
        /// <returns>uid.</returns>
        public object GetProductIdByCode(string code)
        {
            return productRepository.GetIdByCode(code);
        }

        /// <summary>
        /// Gets the product idenitifier from database by defined barcode.
        /// </summary>
        /// <param name="barcode">The product barcode.</param>
        /// <returns>uid.</returns>
        public object GetProductIdByBarcode(string barcode)
        {
            return productRepository.GetIdByBarcode(barcode);
        }

        /// <summary>
        /// Determines whether database contains products.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool HasProducts()
        {
            return productRepository.HasProducts();
        }

        /// <summary>
        /// Sets the product group.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="productGroup">The product group.</param>
        public void SetProductGroup(Product product, ProductGroup productGroup)
        {
            productRepository.UpdateProductGroup(product, productGroup);
        }

        /// <summary>
        /// Updates the product price and markup.
        /// </summary>
        /// <param name="product">The product.</param>
        public void UpdatePricesAndMarkup(Product product)
        {
            productRepository.UpdatePricesAndMarkup(product);
        }

        public void UpdateLastPurchasePrice(object id, decimal price)
        {
            productRepository.UpdateLastPurchasePrice(id, price);
        }

        /// <summary>
        /// Replaces the tax.
        /// </summary>
        /// <param name="oldTax">The old tax.</param>
        /// <param name="newTax">The new tax.</param>
        public void ReplaceTax(Tax oldTax, Tax newTax)
        {
            productRepository.ReplaceTax(oldTax, newTax);
        }

        /// <summary>
        /// Updates the product rank.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="rank">The rank.</param>
        public void SetProductRank(object productId, int rank)
        {
            productRepository.SetProductRank(productId, rank);
        }

        public void SetProductGroupRank(object productGroupId, int rank)
        {
            productGroupRepository.SetProductGroupRank(productGroupId, rank);
        }

        /// <summary>
        /// Resets products and product group rank
        /// </summary>
        public void ResetRank()
        {
            // Product ranks are reset before group ranks.
            productRepository.ResetRank();
            productGroupRepository.ResetRank();
        }

        public int GetMaxProductRank()
        {
            return productRepository.GetMaxRank();
        }

        public int GetMaxProductGroupRank()
        {
            return productGroupRepository.GetMaxRank();
        }

        public IEnumerable<ItemPath> GetProductGroupsPaths()
        {
            return productGroupRepository.GetProductGroupsPaths();
        }

        public IEnumerable<Product> GetFiscalPrinterProducts()
        {
            return productRepository.GetFiscalProducts();
        }

        public void OnFiscalItemProgrammed(Product product)
        {
            productRepository.InsertFiscalItem(product);
        }

        public void OnFiscalItemDeleted(Product product)
        {
            productRepository.DeleteFiscalItem(product);
        }

        public void OnFiscalItemsDeleted()
        {
            productRepository.DeleteFiscalItems();
        }
    }
}
