/*
 * Wraps one Product model so editors can bind to its fields. Many getters read through to the
 * model null-safely, returning null or zero when no product is set, and setters write straight
 * into the model, with some of them raising change notifications. Tax-derived prices come from the
 * resolved tax handler. The display texts join barcodes and tax rates into comma-separated
 * strings.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// View model for the <see cref="Product" />.
    /// </summary>
    public class ProductViewModel : ProductEntityViewModelBase
    {
        private Product _product;

        protected object parentGroupId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductViewModel" /> class.
        /// </summary>
        public ProductViewModel()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductViewModel" /> class.
        /// </summary>
        public ProductViewModel(Product product) : this()
        {
            // Routes through the setter so the measurement-unit default and the full property
            // refresh apply.
            Product = product;
        }

        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        /// <value>The product.</value>
        public virtual Product Product
        {
            get
            {
                return _product;
            }
            set
            {
                _product = value;

                // Replaces a null MeasurementUnit with an empty one on the model itself, so bound
                // editors always find one.
                if(Product.MeasurementUnit == null)
                {
                    Product.MeasurementUnit = new MeasurementUnit();
                }

                // An empty property name tells bindings that every property changed, because all
                // of them read from the new product.
                OnPropertyChanged(string.Empty);
            }
        }

        [Required()]
        public override string Name
        {
            get
            {
                return Product?.Name;
            }
            set
            {
                // When the value is unchanged, both the write and the notification are skipped.
                if (Product.Name != value)
                {
                    Product.Name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        public string Color
        {
            get
            {
                return Product?.Color;
            }
            set
            {
                Product.Color = value;
                OnPropertyChanged(() => Color);
            }
        }

        public virtual decimal Price
        {
            get
            {
                // Falls back to zero when no product is set, so bindings always get a number.
                return Product?.Price ?? decimal.Zero;
            }
            set
            {
                if (Product.Price != value)
                {
                    Product.Price = value;
                }
            }
        }

        /// <summary>
        /// For a tax-inclusive price of 110, if the handler reports a tax amount of 10, the result
        /// is 100. A price that is not tax-inclusive is already before tax and is returned as
        /// stored.
        /// </summary>
        public decimal PriceBeforeTax => Product.IsTaxInclusivePrice ? Product.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(Product.Price, Product.Taxes) : Product.Price;
        /// <summary>
        /// A tax-inclusive price is returned as stored. Otherwise the handler adds the product's
        /// taxes to the stored price.
        /// </summary>
        public decimal PriceAfterTax => Product.IsTaxInclusivePrice ? Product.Price : TaxHandlerResolver.GetInstance().GetPriceAfterTax(Product.Price, Product.Taxes);

        public virtual decimal Cost
        {
            get
            {
                return Product?.Cost ?? decimal.Zero;
            }
            set
            {
                if (Product.Cost != value)
                {
                    Product.Cost = value;
                }
            }
        }

        public virtual decimal Markup
        {
            get
            {
                return Product?.Markup ?? decimal.Zero;
            }
            set
            {
                if (Product.Markup != value)
                {
                    Product.Markup = value;
                }
            }
        }

        public override PosItem Item
        {
            // Exposes the model to the base class as its PosItem.
            get { return this.Product; }
        }
        
        /// <summary>
        /// Barcodes with values "111" and "222" produce "111, 222".
        /// </summary>
        public string BarcodesText => string.Join(", ", Product.Barcodes.Select(x => x.Value));

        public bool IsEnabled
        {
            get
            {
                return Product.IsEnabled;
            }
            set
            {
                Product.IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        public byte[] Image
        {
            get
            {
                return Product?.Image;
            }
            set
            {
                Product.Image = value;
                OnPropertyChanged(() => Image);
            }
        }

        public string TaxesText => string.Join(", ", Product.Taxes.Select(x => x.RateDisplay));

        public int? AgeRestriction
        {
            get
            {
                return Product?.AgeRestriction;
            }
            set
            {
                Product.AgeRestriction = value;
                OnPropertyChanged(() => AgeRestriction);
                // IsAgeRestricted depends on this value, so it is re-raised as well.
                OnPropertyChanged(() => IsAgeRestricted);
            }
        }

        /// <summary>
        /// Any non-null value, including zero, counts as restricted.
        /// </summary>
        public bool IsAgeRestricted => Product?.AgeRestriction != null ? true : false;
    }
}
