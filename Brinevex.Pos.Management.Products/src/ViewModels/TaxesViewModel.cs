/*
 * Holds the taxes listed on the taxes tab and the selected one. Items is read from the product
 * facade on first use. OnAddTax and OnUpdateTax bring the list up to date after an editor has
 * saved a tax, and each one selects that tax. OnDelete asks the user, deletes through the facade
 * and removes the row only after the delete has succeeded.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// The taxes listed on the taxes tab; loaded lazily, so setting Items to null reloads them.
    /// </summary>
    public class TaxesViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<TaxesViewModel>();

        private ObservableCollection<Tax> _items;
        private Tax _selectedItem;

        public ObservableCollection<Tax> Items
        {
            // The list is built on first read, so the facade is queried only after a refresh or on
            // first use.
            get { return _items ?? (_items = new ObservableCollection<Tax>(Singleton<ProductFacade>.Instance.GetTaxes())); }
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Tax SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public void OnRefresh()
        {
            // Clearing the backing list makes the next read of Items load it again; the change
            // notification makes the bindings do that read.
            Items = null;
        }

        public void OnAddTax(Tax tax)
        {
            // The new tax goes to the end of the list and becomes the selection.
            Items.Add(tax);
            SelectedItem = tax;
        }

        public void OnUpdateTax(Tax tax)
        {
            // The row is found by Id, because the tax handed in may be a different object than the
            // listed one. First throws if no listed tax has that Id.
            var index = Items.IndexOf(Items.First(x => x.Id.Equals(tax.Id)));

            // Replacing the row at the same index keeps the tax at its place in the list. For
            // example, a tax at index 2 stays at index 2.
            Items[index] = tax;
            SelectedItem = tax;
        }

        /// <summary>
        /// Deletes the selected tax after a yes; a tax still in use is kept with a message.
        /// </summary>
        public void OnDelete()
        {
            // The confirmation text is built by filling the tax's name into the translated format
            // string. Only an explicit true from the dialog goes on to delete.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("Management.Products.Taxes.Delete.Confirmation"), SelectedItem.Name),
                TranslationService.GetTranslation("Management.Products.Taxes.Delete.Title"), MessageBoxButton.YesNo, DialogType.Question) == true)
            {
                try
                {
                    Singleton<ProductFacade>.Instance.DeleteTax(SelectedItem);

                    // The row is removed only after DeleteTax returns, so when the delete throws,
                    // the list still shows the tax.
                    Items.Remove(SelectedItem);
                }
                catch (DataViolationException)
                {
                    // A data violation gets a translated message and isn't logged; any other
                    // exception is logged and its own message is shown.
                    ShowNotification(TranslationService.GetTranslation("Management.Products.Taxes.Delete.DataViolation"), NotificationMessageType.Error);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }
            }
        }
    }
}
