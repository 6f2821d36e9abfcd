/*
 * Keeps the product catalogue in memory for fast lookups and passes every other catalogue request
 * on to the product service. LoadProducts walks the group tree and builds fresh dictionaries and a
 * list, swapping them in only at the end. The lookups are correct only after LoadProducts has run,
 * and they are not refreshed by the pass-through calls below.
 */
namespace Brinevex.Pos.Facade
{
    using Core;
    using Core.Models;
    using Core.Models.Import;
    using Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brinevex.Modularity.Infrastructure;

    /// <summary>
    /// The product catalogue as the sale screens use it: loaded once by LoadProducts and looked up
    /// by group id, by upper-case code and by barcode.
    /// </summary>
    public class ProductFacade : Singleton<ProductFacade>
    {
        /// <summary>
        /// The service is resolved anew on each access, never kept.
        /// </summary>
        private IProductService Service => BrinevexContainer.Resolve<IProductService>();

        /// <summary>
        /// The four collections below are replaced as a whole by LoadProducts, never changed in
        /// place.
        /// </summary>
        public Dictionary<object, ProductGroup> ProductGroups { get; private set; } = new Dictionary<object, ProductGroup>();

        public Dictionary<string, Product> Products { get; private set; } = new Dictionary<string, Product>();

        public Dictionary<string, Product> BarCodes { get; private set; } = new Dictionary<string, Product>();

        public List<Product> ProductList { get; private set; } = new List<Product>();

        /// <summary>
        /// Reads the tree of groups with their enabled products, the root under id 0, and lets each
        /// post-processor plug-in see each product; a product that a post-processor fails on is left
        /// out and reported.
        /// </summary>
        public LoadProductsResult LoadProducts()
        {
            var result = new LoadProductsResult();
            // With no items locator registered, the load runs with no post-processors.
            var postprocessors = BrinevexContainer.Resolve<ItemsLocator>()?.GetItems<IProductLoaderPostprocessor>().ToList() ?? new List<IProductLoaderPostprocessor>();

            var groups = new Dictionary<object, ProductGroup>();
            var products = new Dictionary<string, Product>();
            var barcodes = new Dictionary<string, Product>();
            var list = new List<Product>();
            var pending = new Stack<ProductGroup>();
            // The root group must not be null; otherwise reading group.Id after the first Pop
            // throws.
            pending.Push(Service.GetRootGroupWithEnabledProducts());

            while (pending.Count > 0)
            {
                var group = pending.Pop();
                // A group id met twice keeps the later group.
                groups[group.Id] = group;

                // The stack makes the walk depth-first, last child first. With a root holding
                // groups A then B, root products are listed first, then B's, then A's.
                foreach (var child in group.Items.OfType<ProductGroup>())
                {
                    pending.Push(child);
                }

                foreach (var product in group.Items.OfType<Product>())
                {
                    try
                    {
                        // Post-processors run in order, so if the second one throws, the first has
                        // already changed the product.
                        postprocessors.ForEach(x => x.Process(product));
                    }
                    catch (Exception ex)
                    {
                        result.FailedItems.Add(new ProductLoadError { Product = product, Message = ex.Message });
                        // A refused product goes into no list or lookup, though it stays in its
                        // group's Items.
                        continue;
                    }

                    list.Add(product);

                    if (!string.IsNullOrEmpty(product.Code))
                    {
                        // Keys use ToUpper in the current culture, so lookups must upper-case the
                        // same way; with duplicate codes the product met last wins, and a product
                        // without a code is reachable only through the list and its barcodes.
                        products[product.Code.ToUpper()] = product;
                    }

                    foreach (var barcode in product.Barcodes.Where(x => !string.IsNullOrEmpty(x.Value)))
                    {
                        // Barcodes are stored without case change, and a barcode shared by
                        // products maps to the last one met.
                        barcodes[barcode.Value] = product;
                    }
                }
            }

            // Assigned only after the whole walk, so an exception thrown while reading the tree
            // leaves the previous catalogue in place.
            ProductGroups = groups;
            Products = products;
            BarCodes = barcodes;
            ProductList = list;

            return result;
        }

        /// <summary>
        /// This and every method below hand the call to the product service and never read the
        /// cached dictionaries; GetProduct, for example, asks the service even for a product
        /// already loaded.
        /// </summary>
        public Product GetProduct(object id)
        {
            return Service.GetProduct(id);
        }

        public IEnumerable<Product> GetProducts(ProductGroup group)
        {
            return Service.GetProducts(group);
        }

        public IEnumerable<ProductGroup> GetProductGroups()
        {
            return Service.GetProductGroups();
        }

        public IEnumerable<Product> GetFiscalPrinterProducts()
        {
            return Service.GetFiscalPrinterProducts();
        }

        public IEnumerable<Tax> GetTaxes()
        {
            return Service.GetTaxes();
        }

        public void DeleteTax(Tax tax)
        {
            Service.DeleteTax(tax);
        }

        public IEnumerable<VATRate> GetVATRates()
        {
            return Service.GetVATRates();
        }

        public VATRate GetVATRate(object uid)
        {
            return Service.GetVATRate(uid);
        }

        public void SaveVATRate(VATRate rate)
        {
            Service.SaveVATRate(rate);
        }

        public void DeleteVATRate(VATRate rate)
        {
            Service.DeleteVATRate(rate);
        }

        public string GetNextCode()
        {
            return Service.GetNextCode();
        }

        public ProductsImportResult Import(IEnumerable<Product> products)
        {
            return Service.Import(products);
        }

        public void SetProductGroup(Product product, ProductGroup productGroup)
        {
            Service.SetProductGroup(product, productGroup);
        }

        public void UpdateVisualAppearance(PosItem item)
        {
            Service.UpdateVisualAppearance(item);
        }

        public void SetAveragePrice(Warehouse warehouse, Product product, DateTime date, decimal price)
        {
            Service.SetAveragePrice(warehouse, product, date, price);
        }
    }
}
