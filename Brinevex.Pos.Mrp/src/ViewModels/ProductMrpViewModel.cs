/*
 * Edits one product's maximum retail price. Assigning Product loads its stored price from
 * IMrpService, MaximumRetailPrice holds the edited value, and Save writes that value back for the
 * product.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Mrp.Services;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Mrp.ViewModels
{
    public class ProductMrpViewModel : ViewModelBase
    {
        private Product _product;
        private decimal _maximumRetailPrice;

        /// <summary>
        /// Resolved from the container on each access rather than held in a field.
        /// </summary>
        private IMrpService Service => BrinevexContainer.Resolve<IMrpService>();

        public Product Product
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;

                    // Assigning null keeps the previous price in MaximumRetailPrice, and assigning
                    // the same product again reloads nothing.
                    if (value != null)
                    {
                        MaximumRetailPrice = Service.GetMaximumRetailPrice(value.Id);
                    }

                    OnPropertyChanged("Product");
                }
            }
        }

        public decimal MaximumRetailPrice
        {
            get { return _maximumRetailPrice; }
            set
            {
                _maximumRetailPrice = value;
                OnPropertyChanged("MaximumRetailPrice");
            }
        }

        public bool Save()
        {
            // Requires Product to be set and returns the service's success flag.
            return Service.Save(Product.Id, MaximumRetailPrice);
        }
    }
}
