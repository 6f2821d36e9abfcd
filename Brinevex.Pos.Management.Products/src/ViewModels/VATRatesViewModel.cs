/*
 * Backs the VAT rate list: Items is loaded lazily from the product facade and then kept in step
 * with edits in place instead of being reloaded. The list view calls OnAddTax and OnUpdateTax
 * after an editor saves, OnRefresh to force a reload, and OnDelete to remove the selected rate
 * after confirmation. SelectedItem gates the Edit and Delete commands and moves to each added or
 * updated rate.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common;
using Brinevex.Common.Logging;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class VATRatesViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ObservableCollection<VATRate> _items;
        private VATRate _selectedItem;

        public RelayCommand Edit { get; set; }
        public RelayCommand Delete { get; set; }

        public VATRatesViewModel()
        {
            // The commands are created only at run time; in the designer they stay null.
            if (!IsInDesignMode)
            {
                Edit = new RelayCommand((x) => OnEdit(), (x) => SelectedItem != null);
                Delete = new RelayCommand((x) => OnDelete(), (x) => SelectedItem != null);
            }
        }

        internal void OnRefresh()
        {
            // Clearing the field raises an Items change, and the next read of Items fetches a
            // fresh list from the facade.
            Items = null;
        }

        public void OnAddTax(VATRate tax)
        {
            Items.Add(tax);
            SelectedItem = tax;
        }

        public void OnUpdateTax(VATRate tax)
        {
            // Matches by Uid, so the saved object may be a different instance from the listed one;
            // First throws InvalidOperationException if no listed rate has that Uid.
            var selected = Items.First(x => x.Uid.Equals(tax.Uid));

            var index = Items.IndexOf(selected);

            // Replacing at the same index keeps the rate's position in the list and raises a
            // Replace notification on the collection.
            Items[index] = tax;

            SelectedItem = tax;
        }

        private void OnEdit()
        {
            // Loads the rate again by Uid from the facade before opening the editor.
            var tax = Singleton<ProductFacade>.Instance.GetVATRate(SelectedItem.Uid);

            OpenVATRateView(tax);
        }
        public ObservableCollection<VATRate> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<VATRate>(Singleton<ProductFacade>.Instance.GetVATRates());
                }

                return _items;
            }
            set
            {
                _items = value;

                OnPropertyChanged("Items");
            }
        }
        public VATRate SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        private void OpenVATRateView(VATRate rate)
        {
            var dialog = BrinevexContainer.GetInstance<IVATRateView>();
            dialog.VATRate = rate;

            // A null Uid marks an unsaved rate, which gets the plain New title; otherwise the Edit
            // title is formatted with the rate's name.
            var title = rate.Uid != null ? string.Format(TranslationService.GetTranslation("Management.Products.VATRates.Edit.Title"), rate.Name) :
                TranslationService.GetTranslation("Management.Products.VATRates.New");

            OpenView(title, dialog);
        }

        public void OnDelete()
        {
            bool? result = ShowDialog(string.Format(TranslationService.GetTranslation("Management.Products.VATRates.Delete.Confirmation"), SelectedItem.Name),
               TranslationService.GetTranslation("Management.Products.VATRates.Delete.Title"), MessageBoxButton.YesNoCancel, DialogType.Question);

            // Only an explicit Yes deletes; No, Cancel or a null result leave everything
            // unchanged.
            if (result.HasValue && result == true)
            {

                try
                {
                    Singleton<ProductFacade>.Instance.DeleteVATRate(SelectedItem);

                    // The rate leaves the list only after the facade delete succeeds; on failure
                    // it stays listed and the error message is shown.
                    Items.Remove(SelectedItem);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(string.Format(TranslationService.GetTranslation("Management.Products.VATRates.Delete.Error"), ex.Message), NotificationMessageType.Error);
                }
            }
        }
    }
}
