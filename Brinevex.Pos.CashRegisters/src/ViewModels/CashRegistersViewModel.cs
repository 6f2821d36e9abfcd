/*
 * Backs the cash register list: Items is filled lazily from the cash register service on first
 * read, SelectedItem tracks the selection, and Delete removes the selected register after a
 * confirmation dialog. Refresh clears the list so the next read reloads it. AddCashRegister and
 * UpdateCashRegister merge results from the edit flyout into the loaded list and select them,
 * without another service query.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brinevex.Pos.Core.Exceptions;
using System.Windows;
using Brinevex.Pos.Core;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Logging;

namespace Brinevex.Pos.CashRegisters.ViewModels
{
    /// <summary>
    /// View model for cash registers.
    /// </summary>
    public class CashRegistersViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<CashRegistersViewModel>();
          
        private ObservableCollection<CashRegister> _items;
        private CashRegister _cashRegister;

        /// <summary>
        /// Gets or sets the delete.
        /// </summary>
        /// <value>
        /// The delete.
        /// </value>
        public RelayCommand Delete { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CashRegistersViewModel"/> class.
        /// </summary>
        public CashRegistersViewModel()
        {
            // The designer never binds Delete, whose can-execute check reads Items and so would
            // query the service.
            if (IsInDesignMode == false)
                BindCommands();
        }

        private void BindCommands()
        {
            this.Delete = new RelayCommand(x => OnDelete(), x =>
            {
                // Disabled when fewer than two registers are loaded: with two items the command is
                // enabled, with one it is not, so the last remaining register cannot be deleted
                // through this command.
                return this.SelectedItem != null && Items.Count > 1;
            });
        }

        private void OnDelete()
        {
            if (base.ShowDialog(string.Format(TranslationService.GetTranslation("CashRegisters.Delete.Confirmation"), SelectedItem.Name), TranslationService.GetTranslation("CashRegisters.Delete.Title"),
                    MessageBoxButton.YesNo, Common.DialogType.Question) == true)
            {
                try
                {
                    // The service delete runs first; the item leaves the list only if that call
                    // did not throw.
                    Service.Delete(SelectedItem.Id);
                    Items.Remove(this.SelectedItem);
                }
                catch (DataViolationException ex)
                {
                    logger.Error(ex);

                    // A data violation from the service is reported with the last-register message
                    // instead of the exception text.
                    base.ShowNotification(TranslationService.GetTranslation("CashRegisters.Delete.Error.LastCashRegister"), NotificationMessageType.Error);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    base.ShowNotification(ex.Message, Core.NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        private static ICashRegisterService Service
        {
            get
            {
                // Resolved from the container on each access, not cached.
                return BrinevexContainer.Resolve<ICashRegisterService>();
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ObservableCollection<CashRegister> Items
        {
            get
            {
                // Loads from the service on the first read after construction or after Refresh.
                if (_items == null)
                {
                    _items = new ObservableCollection<CashRegister>(Service.GetCashRegisters());
                }

                return _items;
            }
            private set
            {
                _items = value;

                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public CashRegister SelectedItem
        {
            get
            {
                return _cashRegister;
            }
            set
            {
                _cashRegister = value;

                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Setting null raises a change notification for Items; bindings then read the getter,
            // which reloads from the service.
            Items = null;
        }

        /// <summary>
        /// Adds the cash register.
        /// </summary>
        /// <param name="cr">The cr.</param>
        public void AddCashRegister(CashRegister cr)
        {
            Items.Add(cr);

            base.ShowNotification(TranslationService.GetTranslation("CashRegisters.Saved.Created"), NotificationMessageType.Success);
            // Selecting the new item after the add keeps the grid on the register just created.
            this.SelectedItem = cr;
        }

        /// <summary>
        /// Updates the cash register.
        /// </summary>
        /// <param name="cr">The cr.</param>
        public void UpdateCashRegister(CashRegister cr)
        {
            // Finds the loaded item with the same Id and replaces it at that position; First
            // throws InvalidOperationException when no item matches.
            var index = Items.IndexOf(Items.First(x => x.Id.Equals(cr.Id)));

            Items[index] = cr;

            base.ShowNotification(TranslationService.GetTranslation("CashRegisters.Saved.Updated"), NotificationMessageType.Success);
            this.SelectedItem = cr;
        }
    }
}
