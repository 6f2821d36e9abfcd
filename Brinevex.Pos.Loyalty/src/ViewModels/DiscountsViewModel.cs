/*
 * Edits a customer's discount list. Assigning a different, non-null Customer loads that customer's
 * discounts from the customer facade into a new observable collection. The commands add, remove or
 * clear entries in that collection only. ApplyDiscounts then writes back to the customer the
 * entries whose value is greater than zero.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels
{
    public class DiscountsViewModel : ViewModelBase
    {
        private Customer _customer;

        public RelayCommand AddItem { get; set; }

        public RelayCommand RemoveDiscount { get; set; }

        public RelayCommand ClearDiscounts { get; set; }

        public DiscountsViewModel()
        {
            // In design mode no commands are created, so the command properties stay null.
            if (!IsInDesignMode)
            {
                AddItem = new RelayCommand((x) => OnAddItem((PosItem)x));
                RemoveDiscount = new RelayCommand((x) => Discounts.Remove((CustomerDiscount)x));
                ClearDiscounts = new RelayCommand((x) => Discounts.Clear());
            }
        }

        private void OnAddItem(PosItem item)
        {
            AddDiscount(item);
        }

        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                // Assigning the same customer again skips the reload. Assigning null keeps the
                // previous Discounts collection.
                if (_customer != value)
                {
                    _customer = value;

                    if (value != null)
                    {
                        LoadDiscounts();
                    }

                    OnPropertyChanged("Customer");
                }
            }
        }

        public ObservableCollection<CustomerDiscount> Discounts { get; private set; }

        /// <summary>
        /// Load customer discounts.
        /// </summary>
        private void LoadDiscounts()
        {
            // Discounts is replaced with a new collection, which is why it is announced at the end
            // of this method.
            Discounts = new ObservableCollection<CustomerDiscount>(Singleton<CustomerFacade>.Instance.GetCustomerDiscounts(Customer));

            // A product-group discount whose item id is 0 has its item name replaced with the
            // translated root-group label.
            var catalogDiscount = Discounts.FirstOrDefault(x => x.DiscountType == DiscountTarget.ProductGroup && x.ItemId.Equals(0));

            if (catalogDiscount != null)
            {
                catalogDiscount.Item.Name = TranslationService.GetTranslation("Management.Products.Groups.Root");
            }

            OnPropertyChanged("Discounts");
        }

        internal void AddDiscount(PosItem item)
        {
            // An existing entry counts as a duplicate when both ids are null, or when the ids are
            // equal and the entry's type matches the item's kind. So if a group with id 5 already
            // has a discount, a product with id 5 can still be added.
            if (Discounts.Any(
                x =>
                (x.ItemId == null && item.Id == null ||
                (x.ItemId.Equals(item.Id)
                 && (item is ProductGroup ? x.DiscountType == DiscountTarget.ProductGroup : x.DiscountType == DiscountTarget.Product)))))
            {
                ShowNotification(string.Format( TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Discounts.Existing"), item.Name));
            }
            else Discounts.Add(new CustomerDiscount()
                {
                    DiscountType = item is ProductGroup ? DiscountTarget.ProductGroup : DiscountTarget.Product,
                    Item = item
                });
        }

        /// <summary>
        /// Apply discounts to out local Customer variable.
        /// </summary>
        internal void ApplyDiscounts()
        {
            // Entries with a value of 0 or less are dropped. Customer must be set before this is
            // called.
            Customer.Discounts = Discounts.Where(x => x.Value > 0).ToList();
        }
    }
}
