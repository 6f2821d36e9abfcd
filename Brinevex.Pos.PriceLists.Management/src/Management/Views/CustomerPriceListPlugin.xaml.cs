/*
 * Customer editor panel for the "Customer.Payment" region that lets the user assign one price list
 * to a customer. Assigning Customer loads all price lists, puts a "none" entry first and
 * preselects the customer's current list. It then rebinds the view. Picking a different entry sets
 * a change flag. Save writes the selection through the price list service only when that flag is
 * set, and Validate always reports success.
 */
using Brinevex.Common;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValidationResult = Brinevex.Pos.Core.Models.ValidationResult;

namespace Brinevex.Pos.PriceLists.Management.Views
{
    /// <summary>
    /// Interaction logic for CustomerPriceListPlugin.xaml
    /// </summary>
    [MinVersion(VersionConstants.MIN_VERSION)]
    [ModuleDependency("Brinevex.Pos.Management.Customers")]
    [Region("Customer.Payment")]
    public partial class CustomerPriceListPlugin : UserControl, IEmbeddedCustomerPlugin
    {
        private PriceList _selectedItem = null;
        private bool hasChanges = false;
        private Customer customer;

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private static IPriceListService Service
        {
            get
            {
                return BrinevexContainer.Resolve<IPriceListService>();
            }
        }

        public CustomerPriceListPlugin()
        {
            // The content's data context is set to this control so the XAML can bind to Items and
            // SelectedItem.
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;
        }

        public Customer Customer
        {
            get
            {
                return customer;
            }
            set
            {
                // Reloading happens only when a different reference is assigned; assigning the
                // same customer again does nothing.
                if (customer != value)
                {
                    customer = value;

                    this.LoadPriceLists();
                }
            }
        }

        public void Initialize()
        {
            
        }

        private void LoadPriceLists()
        {
            this.Items = Service.GetPriceLists().ToList();

            // The "none" entry has only a translated Name and no Id, and it always sits at index
            // 0, so First() returns it.
            this.Items.Insert(0, new PriceList { Name = TranslationService.GetTranslation("PriceLists.Settings.PriceList.None") });

            var active = Service.GetCustomerPriceList(Customer.Id);

            if (active != null)
            {
                // Matching is by Id. The "none" entry has a null Id, so it never matches. If the
                // customer's list is not among the loaded lists, the selection falls back to the
                // "none" entry.
                this._selectedItem =
                    this.Items.FirstOrDefault(x => x.Id?.Equals(active?.Id) ?? false) ??
                    this.Items.First();
            }
            else
            {
                // The field is set directly, bypassing the SelectedItem setter, so loading never
                // marks the panel as changed.
                this._selectedItem = this.Items.First();
            }

            // Re-assigning the data context makes the view pick up the reloaded list and selection.
            (Content as FrameworkElement).DataContext = null;
            (Content as FrameworkElement).DataContext = this;
        }

        public PriceList SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Comparison is by reference, so choosing the already selected object does not set
                // hasChanges.
                if (value != _selectedItem)
                {
                    _selectedItem = value;

                    hasChanges = true;
                }
            }
        }

        public List<PriceList> Items { get; set; }

        public bool Save()
        {
            // Save returns true whether or not anything was written. The saved selection may be
            // the "none" entry.
            if (hasChanges)
            {
                Service.SaveCustomerPriceList(this.Customer, this._selectedItem);
            }

            return true;
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(true); ;
        }
    }
}
