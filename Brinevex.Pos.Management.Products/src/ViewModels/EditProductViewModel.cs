/*
 * Backs the product editor. Setting Product records its cost and fills ProductTaxes with the
 * product's taxes, or with the configured defaults for a product that has no Id and no taxes. The
 * commands add comments and add or remove tax rows. Save copies the chosen group and tax rows back
 * onto the product, validates it, and then stores it through the product service. Taxes is read
 * from the product facade once and then cached.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// The product editor: the product, its group and its taxes (a new product starts with the
    /// default taxes of the products' settings), saved through the product service.
    /// </summary>
    public class EditProductViewModel : ProductViewModel
    {
        /// <summary>
        /// Shared by all instances; Save writes service failures to this logger.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<EditProductViewModel>();

        /// <summary>
        /// The product's cost as it was when Product was set; IsCostPriceChanged compares against
        /// it.
        /// </summary>
        private decimal originalCost;
        private List<Tax> taxes;

        public EditProductViewModel()
        {
            AddComment = new RelayCommand(x => Product.Comments.Add((string)x));
            // A new row starts with a clone of the first available tax, so changing the row's tax
            // doesn't change the shared Taxes list. The command can run only while at least one
            // tax exists.
            AddTax = new RelayCommand(x => ProductTaxes.Add(new TaxItem(Taxes.First().Clone() as Tax)), x => Taxes.Any());
            RemoveTax = new RelayCommand(x => ProductTaxes.Remove((TaxItem)x));
        }

        /// <summary>
        /// A tax of the product as the editor lists it; Id selects it among Taxes.
        /// </summary>
        public class TaxItem
        {
            public TaxItem(Tax tax)
            {
                Tax = tax;
            }

            /// <summary>
            /// The tax held by this row; GetSelectedTaxes returns these Tax objects.
            /// </summary>
            public Tax Tax { get; }

            public object Id => Tax.Id;
        }

        public RelayCommand AddComment { get; }

        public RelayCommand AddTax { get; }

        public RelayCommand RemoveTax { get; }

        public bool IsLoaded { get; set; }

        public ProductGroupViewModel ProductGroup { get; set; }

        public List<ProductGroupViewModel> ProductGroups { get; set; }

        public ObservableCollection<TaxItem> ProductTaxes { get; } = new ObservableCollection<TaxItem>();

        /// <summary>
        /// Loaded from the facade on first read and then reused; later changes to the tax table are
        /// not seen by this instance.
        /// </summary>
        public List<Tax> Taxes => taxes ?? (taxes = Singleton<ProductFacade>.Instance.GetTaxes().ToList());

        public bool IsCostPriceChanged => Product.Cost != originalCost;

        public override Product Product
        {
            get { return base.Product; }
            set
            {
                base.Product = value;
                // The setter reads value.Cost and value.Taxes, so Product must not be set to null.
                originalCost = value.Cost;

                // A product with no Id and no taxes gets the configured default taxes. Ids are
                // compared through ToString, so a default id of 5 matches a tax whose Id is 5 even
                // when the two are held as different types. Any other product keeps its own taxes.
                var productTaxes = value.Id == null && !value.Taxes.Any()
                    ? Taxes.Where(x => Configuration<Config>.Instance.DefaultTaxes.Any(id => id.ToString() == x.Id.ToString()))
                    : value.Taxes;

                // The old rows are cleared first, so switching products never mixes tax rows from
                // two products.
                ProductTaxes.Clear();

                foreach (var tax in productTaxes)
                {
                    ProductTaxes.Add(new TaxItem(tax));
                }
            }
        }

        public IEnumerable<Tax> GetSelectedTaxes()
        {
            return ProductTaxes.Select(x => x.Tax);
        }

        public bool Save()
        {
            // A missing ProductGroup leaves the product with no group.
            Product.Group = ProductGroup?.ProductGroup;
            // The group and taxes are copied onto the product before validation, so the validator
            // checks what will actually be stored.
            Product.Taxes = new TaxList(GetSelectedTaxes());

            var result = ModelValidator.Validate(Product);

            if (!result.IsValid)
            {
                ShowNotification(result.Message, NotificationMessageType.Error);
                return false;
            }

            try
            {
                // A failed validation returns false earlier, so this is reached only with a valid
                // product. An exception from the service is logged and shown, and Save returns
                // false.
                BrinevexContainer.Resolve<IProductService>().Save(Product);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                ShowNotification(ex.Message, NotificationMessageType.Error);
                return false;
            }
        }
    }
}
