using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Contract for products, groups, taxes, ranks and fiscal printer items.
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Return root product group.
        /// </summary>
        ProductGroup GetRootGroup();

        /// <summary>
        /// Return root product group with products sorted by specified option.
        /// </summary>
        ProductGroup GetRootGroup(ProductSort productSort);

        /// <summary>
        /// Return root product group. Root group contains child products that are enabled only sorted by name. Hidden groups are not included.
        /// </summary>
        ProductGroup GetRootGroupWithEnabledProducts();

        /// <summary>
        /// Same as the parameterless overload, but with the chosen product sort.
        /// </summary>
        ProductGroup GetRootGroupWithEnabledProducts(ProductSort productSort);

        /// <summary>
        /// Get all measurement units.
        /// </summary>
        /// <returns>Measurement units</returns>
        IEnumerable<MeasurementUnit> GetMeasurementUnits();

        /// <summary>
        /// Moves everything using oldTax to newTax.
        /// </summary>
        void ReplaceTax(Tax oldTax, Tax newTax);

        /// <summary>
        /// Get all packages.
        /// </summary>
        /// <returns>Packages</returns>
        IEnumerable<Package> GetPackages();

        /// <summary>
        /// Loads one tax by id.
        /// </summary>
        Tax GetTax(object id);

        /// <summary>
        /// Imports products.
        /// </summary>
        /// <param name="products">Products to import.</param>
        ProductsImportResult Import(IEnumerable<Product> products);

        /// <summary>
        /// Imports products and product groups.
        /// </summary>
        /// <param name="group">Group to import.</param>
        ProductsImportResult Import(ProductGroup group);

        /// <summary>
        /// Saves only how the item is displayed.
        /// </summary>
        void UpdateVisualAppearance(PosItem item);

        /// <summary>
        /// Stores the average price of a product in one warehouse as of the given date.
        /// </summary>
        void SetAveragePrice(Warehouse warehouse, Product product, DateTime date, decimal price);

        /// <summary>
        /// Deletes the tax rate.
        /// </summary>
        /// <param name="vatRate">Tax rate.</param>
        void DeleteTax(Tax vatRate);

        /// <summary>
        /// Saves the tax rate.
        /// </summary>
        /// <param name="vatRate">Tax rate.</param>
        void SaveTax(Tax vatRate);

        /// <summary>
        /// Returns products that should be programmed on fiscal printer
        /// </summary>
        IEnumerable<Product> GetFiscalPrinterProducts();

        /// <summary>
        /// Records that a product was programmed on the fiscal printer.
        /// </summary>
        void OnFiscalItemProgrammed(Product product);

        /// <summary>
        /// Records that one fiscal item was removed from the printer.
        /// </summary>
        void OnFiscalItemDeleted(Product product);

        /// <summary>
        /// Records that every fiscal item was removed, matching DeleteAllItems on the printer.
        /// </summary>
        void OnFiscalItemsDeleted();

        /// <summary>
        /// Get next product code
        /// </summary>
        string GetNextCode();

        /// <summary>
        /// Returns all products.
        /// </summary>
        IEnumerable<Product> GetProducts();

        /// <summary>
        /// Returns products of one group.
        /// </summary>
        IEnumerable<Product> GetProducts(ProductGroup group);

        /// <summary>
        /// Returns all product groups.
        /// </summary>
        IEnumerable<ProductGroup> GetProductGroups();

        /// <summary>
        /// Loads one product by its untyped id.
        /// </summary>
        Product GetProduct(object uid);

        /// <summary>
        /// Delets product group.
        /// </summary>
        /// <param name="productGroup">Product group</param>
        void Delete(ProductGroup productGroup);

        /// <summary>
        /// Gets all tax rates.
        /// </summary>
        /// <returns>Tax rates</returns>
        IEnumerable<Tax> GetTaxes();

        /// <summary>
        /// The VAT rates, one by its Uid, and saving (inserted when it has no Uid) and deleting one.
        /// </summary>
        IEnumerable<VATRate> GetVATRates();

        VATRate GetVATRate(object uid);

        void SaveVATRate(VATRate rate);

        void DeleteVATRate(VATRate rate);

        /// <summary>
        /// Saves the product.
        /// </summary>
        /// <param name="product">Product</param>
        void Save(Product product);

        /// <summary>
        /// Deletes a single product.
        /// </summary>
        void Delete(Product product);

        /// <summary>
        /// Finds a product by code.
        /// </summary>
        Product GetProductByCode(string code);

        /// <summary>
        /// Saves product group.
        /// </summary>
        /// <param name="productGroup">Product group</param>
        void Save(ProductGroup productGroup);

        /// <summary>
        /// Loads one group by id.
        /// </summary>
        ProductGroup GetProductGroup(object id);

        /// <summary>
        /// Highest product id.
        /// </summary>
        int GetLastProductId();

        /// <summary>
        /// Highest product group id.
        /// </summary>
        int GetLastProductGroupId();

        /// <summary>
        /// Returns only the id of the product with the code, not the whole product.
        /// </summary>
        object GetProductIdByCode(string code);

        /// <summary>
        /// Returns only the id of the product with the barcode.
        /// </summary>
        object GetProductIdByBarcode(string barcode);

        /// <summary>
        /// Tells whether any product exists.
        /// </summary>
        bool HasProducts();

        /// <summary>
        /// Moves a product into a group.
        /// </summary>
        void SetProductGroup(Product product, ProductGroup productGroup);

        /// <summary>
        /// Saves a product's prices and markup together.
        /// </summary>
        void UpdatePricesAndMarkup(Product product);

        /// <summary>
        /// Stores the last purchase price for a product id.
        /// </summary>
        void UpdateLastPurchasePrice(object id, decimal price);

        /// <summary>
        /// Sets the rank of a product
        /// </summary>
        void SetProductRank(object productId, int rank);

        /// <summary>
        /// Sets the rank of a product group.
        /// </summary>
        void SetProductGroupRank(object productGroupId, int rank);

        /// <summary>
        /// Returns the maximal product rank.
        /// </summary>
        int GetMaxProductRank();

        /// <summary>
        /// Returns the maximal product group rank.
        /// </summary>
        int GetMaxProductGroupRank();

        /// <summary>
        /// Sets the rank of all products and groups to 0.
        /// </summary>
        void ResetRank();

        /// <summary>
        /// Returns the path of each product group.
        /// </summary>
        IEnumerable<ItemPath> GetProductGroupsPaths();
    }
}
