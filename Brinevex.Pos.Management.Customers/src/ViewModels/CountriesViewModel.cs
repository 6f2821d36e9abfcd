/*
 * Backs a country list screen. Items is loaded lazily from the customer facade on first read, and
 * SelectedItem tracks the focused row. The Delete command removes the selected country after a
 * confirmation dialog. AddCountry and UpdateCountry receive countries saved elsewhere; they patch
 * the in-memory collection instead of reloading it, show a success notification and select the
 * changed country. Refresh discards the collection so the next read of Items fetches it again.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Brinevex.Pos.Management.Customers.ViewModels
{
    public class CountriesViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ObservableCollection<Country> _items;
        private Country _selectedItem;

        public RelayCommand Delete { get; set; }

        #region Ctor

        public CountriesViewModel()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                // Delete can execute only while a country is selected, which lets DeleteCountry
                // read SelectedItem.Name without a null check. In design mode the command is never
                // created and stays null.
                this.Delete = new RelayCommand(x => DeleteCountry(), x => this.SelectedItem != null);
            }
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// Gets/sets items.
        /// </summary>
        public ObservableCollection<Country> Items
        {
            get
            {
                // Loading waits until the first read; after Refresh sets the field to null, the
                // next read queries the facade again.
                if (_items == null)
                {
                    _items = new ObservableCollection<Country>(Singleton<CustomerFacade>.Instance.GetCountries());
                }

                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        internal void Refresh()
        {
            // Setting null raises the Items change notification, so bound views re-read the
            // property and trigger a fresh load.
            Items = null;
        }

        /// <summary>
        /// Gets/sets selectec item.
        /// </summary>
        public Country SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }


        #endregion Properties

        #region Commands

        public void DeleteCountry()
        {
            // The result is compared with true, so a No answer or a dismissed dialog leaves the
            // country untouched.
            if (ShowDialog(
                string.Format(TranslationService.GetTranslation("Management.Countries.Delete.Confirmation"), SelectedItem.Name),
                TranslationService.GetTranslation("Management.Countries.Delete.Title"),
                MessageBoxButton.YesNo,
                DialogType.Negative) == true)
            {
                try
                {
                    // The facade call comes first; if it throws, the list is left unchanged and
                    // the error is logged and shown.
                    Singleton<CustomerFacade>.Instance.DeleteCountry(SelectedItem);

                    this.Items.Remove(this.SelectedItem);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    this.ShowNotification(ex.Message, NotificationMessageType.Error);
                }
            }
        }

        #endregion Commands

        #region Implementation

        public void AddCountry(Country country)
        {
            this.Items.Add(country);

            base.ShowNotification(TranslationService.GetTranslation("Management.Countries.Country.Saved.Created"), NotificationMessageType.Success);

            this.SelectedItem = country;
        }

        public void UpdateCountry(Country country)
        {
            // First throws when no item has the same Id, and nothing here catches it. Example:
            // with Ids 3, 7, 9 and an update for 7, index is 1.
            int index = this.Items.IndexOf(this.Items.First(x => x.Id.Equals(country.Id)));

            // Assigning by index raises a Replace change on the ObservableCollection, so the grid
            // shows the new object in the same position.
            this.Items[index] = country;

            base.ShowNotification(TranslationService.GetTranslation("Management.Countries.Country.Saved.Updated"), NotificationMessageType.Success);

            this.SelectedItem = country;
        }


        #endregion Implementation
    }
}
