/*
 * Lets onboarding build the tax list. Items loads the existing taxes from ProductFacade on first
 * read. Add saves the tax being edited through the inherited Save and appends it, and DeleteTax
 * removes a tax through the facade and then from the list. HasItems is computed from Items, so it
 * is re-notified after each change. AddDefaultTaxRate fills in a zero-rate "No tax" entry and then
 * follows the same add path.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Brinevex.Common.Logging;
using Brinevex.Pos.Common;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class OnboardingVATRatesViewModel : TaxViewModel
    {
        private ObservableCollection<Tax> _items;

        public RelayCommand Add { get; set; }
        public RelayCommand DeleteTax { get; set; }
        public RelayCommand AddDefaultTaxRate { get; set; }

        private readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public OnboardingVATRatesViewModel() : base()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                // Add is enabled only while the edited tax has a name that is not blank.
                Add = new RelayCommand((x) => OnAdd(), (x) => Tax?.Name != null && !string.IsNullOrWhiteSpace(Tax.Name));
                DeleteTax = new RelayCommand((x) => OnDeleteTax((Tax)x));

                AddDefaultTaxRate = new RelayCommand((x) => OnAdd(new Tax()
                {
                    Name = "No tax",
                    Rate = 0M
                }));
            }
        }

        /// <summary>
        /// Sets the inherited Name and Rate to a zero "No tax" entry, then uses the normal add
        /// path, so it is saved like a typed entry.
        /// </summary>
        private void OnAdd(Tax tax)
        {
            this.Name = "No tax";
            this.Rate = 0;
            OnAdd();
        }

        /// <summary>
        /// Loaded from the facade on first read. The setter raises no change notification.
        /// </summary>
        public ObservableCollection<Tax> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<Tax>(Singleton<ProductFacade>.Instance.GetTaxes());
                }

                return _items;
            }

            set
            {
                _items = value;
            }
        }

        private void OnDeleteTax(Tax tax)
        {
            try
            {
                Singleton<ProductFacade>.Instance.DeleteTax(tax);

                // The tax leaves the list only after the facade delete succeeds. If the delete
                // throws, Items is unchanged and the error message is shown.
                Items.Remove(tax);

                this.OnPropertyChanged(nameof(HasItems));
            }
            catch (Exception exc)
            {
                this.logger.Error(exc);

                this.ShowNotification(exc.Message, NotificationMessageType.Error);
            }
        }

        private void OnAdd()
        {
            // On success, the saved Tax instance is appended and a fresh Tax replaces it for the
            // next entry. On failure, the entered values stay so they can be corrected.
            if (Save(true))
            {
                Items.Add(Tax);

                this.OnPropertyChanged(nameof(HasItems));

                Tax = new Tax();
            }
            else
            {
                base.ShowNotification(TranslationService.GetTranslation("Management.Products.VATRates.Onboarding.AddMore.Error"), NotificationMessageType.Error);
            }
        }

        public bool HasItems
        {
            get
            {
                return Items.Any();
            }
        }
    }
}
