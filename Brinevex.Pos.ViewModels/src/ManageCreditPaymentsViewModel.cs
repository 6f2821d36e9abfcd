/*
 * Records a credit payment for a customer and applies it to that customer's unpaid documents.
 * Reading Customers for the first time selects a placeholder entry. Choosing a customer fetches
 * their balance and clears the document list. In manual mode (AutomaticPaymentDistribution false),
 * unpaid documents are loaded as selectable wrappers, and the selection drives SelectedTotal and
 * the tri-state AllDocumentsSelected. Save checks the amount against ActualBalance, then in the
 * background passes the documents, oldest first, to ICreditService.UpdateBalance and prints a
 * receipt. Busy state is set in Save and cleared by UpdateBalanceAndDocuments on success or by
 * HandleError on failure.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Common.Logging;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brinevex.Common.Text;
using System.Threading;

namespace Brinevex.Pos.ViewModels
{
    public class ManageCreditPaymentsViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ManageCreditPaymentsViewModel>();

        /// <summary>
        /// Wraps a Document with a signed Balance and a selection flag for the document list;
        /// IsEnabled is false when the document has no payments, and the select-all setter skips
        /// disabled wrappers.
        /// </summary>
        public class CreditPaymentDocument : PropertyChangedNotifier
        {
            private bool isSelected;

            public bool IsEnabled { get; } = true;

            public CreditPaymentDocument(Document document)
            {
                Document = document;

                if (document.Payments.Any())
                {
                    var paymentAmount = document.Payments.Sum(x => x.Amount);

                    // The sign follows the stock direction: a sale (Out) keeps the amount positive
                    // and a refund negates it. Payments of 30 and 20 on a sale give a balance of 50.
                    Balance = document.DocumentType.StockDirection == StockDirection.Out ? paymentAmount : -paymentAmount;
                }
                else
                {
                    // With no payments the document total is used instead, with the same sign
                    // rule, so a refund with a total of 80 shows -80.
                    Balance = document.DocumentType.StockDirection == StockDirection.Out ? document.Total : -document.Total;
                    IsEnabled = false;
                }
            }

            public Document Document { get; private set; }

            public decimal Balance { get; private set; }

            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;

                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private ICreditService Service
        {
            get
            {
                return BrinevexContainer.Resolve<ICreditService>();
            }
        }

        /// <summary>
        /// The constructor sets PaymentType to the first of PaymentTypes, or null when that list is
        /// empty.
        /// </summary>
        public Payment Payment { get; set; } = new Payment();

        public RelayCommand LoadDocuments { get; set; }

        public RelayCommand SelectItem { get; set; }

        public ObservableCollection<CreditPaymentDocument> Documents { get; set; } = new ObservableCollection<CreditPaymentDocument>();

        public ManageCreditPaymentsViewModel()
        {
            // In design mode the commands stay null and no payment type is set.
            if (IsInDesignMode == false)
            {
                this.Payment.PaymentType = PaymentTypes.FirstOrDefault();

                // The load command is enabled only through CanLoadDocuments, so it needs a real
                // customer and manual mode.
                LoadDocuments = new RelayCommand(x => OnLoadDocuments(), x => CanLoadDocuments);

                SelectItem = new RelayCommand(x => OnItemSelectedChanged());
            }
        }

        public void OnLoadDocuments()
        {
            // The callback replaces the list. Setting AllDocumentsSelected to false here runs over
            // the just-cleared collection, so it touches nothing and resets SelectedTotal to zero.
            // The new wrappers start unselected.
            SystemHelper.RunInBackground(() => Service.GetUnpaidDocuments(SelectedCustomer),
                result =>
                {
                    Documents.Clear();

                    AllDocumentsSelected = false;

                    foreach (var document in result)
                    {
                        Documents.Add(new CreditPaymentDocument(document));
                    }
                }, ex => HandleError(ex));
        }

        /// <summary>
        /// Works out the header checkbox state from the rows: all selected gives true, some gives
        /// null, none gives false. For example, one of three selected gives null. An empty list
        /// gives true, because All on no items is true. It writes the backing field so the setter
        /// does not push the value back onto every row.
        /// </summary>
        public void OnItemSelectedChanged()
        {
            var allSelected = Documents.All(x => x.IsSelected);
            var anySelected = allSelected || Documents.Any(x => x.IsSelected);

            if (allSelected == false && anySelected == true)
            {
                _allDocumentsSelected = null;
            }
            else
            {
                _allDocumentsSelected = allSelected;
            }

            UpdateSelectedTotal();

            OnPropertyChanged(nameof(AllDocumentsSelected));
        }

        private bool _automaticPaymentDistribution = true;
        /// <summary>
        /// Defaults to automatic distribution. Switching to manual with a customer chosen loads
        /// documents at once; switching back leaves any loaded list in place.
        /// </summary>
        public bool AutomaticPaymentDistribution
        {
            get
            {
                return _automaticPaymentDistribution;
            }
            set
            {
                _automaticPaymentDistribution = value;
                OnPropertyChanged(nameof(AutomaticPaymentDistribution));
                OnPropertyChanged(nameof(CanLoadDocuments));
                if (CanLoadDocuments)
                {
                    OnLoadDocuments();
                }
            }
        }

        public void Save()
        {
            // Checks
            if (CanLoadDocuments)
            {
                // In manual mode at least one document must be selected; automatic mode needs no
                // selection.
                if (Documents.Any(x => x.IsSelected) == false)
                {
                    ShowNotification("CreditPayments.Documents.Load.NoDocumentsSelected".GetTranslation(), Core.NotificationMessageType.Alert);

                    return;
                }
            }

            if (Payment.Amount == decimal.Zero)
            {
                ShowNotification("CreditPayments.Payment.Amount.Missing".GetTranslation(), Core.NotificationMessageType.Error);

                return;
            }

            // The amount may not exceed ActualBalance. For example, in manual mode with selected
            // balances of 50 and 30, SelectedTotal is 80 and a payment of 100 is rejected.
            if (Payment.Amount > ActualBalance)
            {
                ShowNotification("CreditPayments.Payment.Amount.Invalid".GetTranslation(), Core.NotificationMessageType.Error);

                return;
            }

            // Update
            IsBusy = true;

            // Assigned and used inside the background action, which prints the receipt from it.
            CreditPaymentSummary summary = null;

            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload
            {
                IsBusy = true,
                Message = "CreditPayments.Documents.Processing".GetTranslation()
            });

            SystemHelper.RunInBackground(() =>
            {
                Thread.Sleep(500);

                // Automatic mode fetches the unpaid documents fresh; manual mode uses the selected
                // wrappers' documents. Both are sorted by ascending Date before UpdateBalance, so
                // the oldest come first.
                var documents = AutomaticPaymentDistribution ? Service.GetUnpaidDocuments(SelectedCustomer) : Documents.Where(x => x.IsSelected).Select(x => x.Document);

                summary = Service.UpdateBalance(SelectedCustomer, Payment, documents.OrderBy(x => x.Date).ToList());

                BrinevexContainer.Resolve<IPrintService>().PrintCreditPaymentReceipt(summary);
            },
                () =>
                {
                    ShowDialog("CreditPayments.Documents.Processing.Completed".GetTranslation(), "CreditPayments.Documents.Processing.Completed.Title".GetTranslation(), Common.DialogType.Information);

                    // After success the balance and list are refreshed, and that step also clears
                    // the busy state set above.
                    UpdateBalanceAndDocuments();
                },
                ex => HandleError(ex));
        }

        /// <summary>
        /// Reloads the balance on the current thread, reloads documents in manual mode or clears a
        /// leftover list otherwise, then hides the busy indicator.
        /// </summary>
        private void UpdateBalanceAndDocuments()
        {
            IsBusy = true;

            Balance = Service.GetBalance(SelectedCustomer);

            if (CanLoadDocuments)
            {
                OnLoadDocuments();
            }
            else if (Documents.Any())
            {
                Documents.Clear();
            }

            HideBusyDialog();
        }

        private void HideBusyDialog()
        {
            IsBusy = false;

            // A null payload pairs with the non-null BusyPayload published in Save.
            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(null);
        }

        /// <summary>
        /// Logs the error and then shows a dialog. An InvalidAmountException gets a dialog with its
        /// available and requested amounts in money format; any other error shows its message. Busy
        /// state is cleared either way, so failure ends like success.
        /// </summary>
        private void HandleError(Exception ex)
        {
            logger.Error(ex);

            var invalidAmountExpcetion = ex as InvalidAmountException;

            if (invalidAmountExpcetion != null)
            {
                ShowDialog(string.Format("CreditPayments.Error.InvalidAmount".GetTranslation(),
                    invalidAmountExpcetion.AvailableAmount.ToString(StringFormatExtension.MoneyFormat),
                    invalidAmountExpcetion.RequestedAmount.ToString(StringFormatExtension.MoneyFormat)), 
                    "CreditPayments.Error.InvalidAmount.Title".GetTranslation(), Common.DialogType.Error);
            }
            else
            {
                ShowDialog(string.Format("CreditPayments.Error.Message".GetTranslation(), ex.Message), "CreditPayments.Error".GetTranslation(), Common.DialogType.Error);
            }

            HideBusyDialog();
        }

        #region Public Properties

        private List<Customer> _customers;
        /// <summary>
        /// Built on first read from CustomerCollection and copied into a list once. That first read
        /// also selects the placeholder at index 0, which has no Id, so IsCustomerSelected is false
        /// and Balance is zero.
        /// </summary>
        public List<Customer> Customers
        {
            get
            {
                if (_customers == null && !IsInDesignMode)
                {
                    _customers = new List<Customer>(CustomerCollection);

                    SelectedCustomer = _customers.First();
                }
                return _customers;
            }
        }

        Customer _selectedCustomer;
        /// <summary>
        /// The setter refreshes dependent flags and fetches the balance only for a customer with an
        /// Id. It clears documents, resets the header state without going through its setter, and
        /// zeroes SelectedTotal. It does not reload documents itself.
        /// </summary>
        public Customer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                _selectedCustomer = value;

                OnPropertyChanged(nameof(SelectedCustomer));
                OnPropertyChanged(nameof(IsCustomerSelected));
                OnPropertyChanged(nameof(CanLoadDocuments));

                Balance = value?.Id != null ? Service.GetBalance(value) : decimal.Zero;

                if (Documents?.Any() == true)
                {
                    Documents?.Clear();
                }

                _allDocumentsSelected = false;

                OnPropertyChanged(nameof(AllDocumentsSelected));

                SelectedTotal = decimal.Zero;
            }
        }

        /// <summary>
        /// Lazy iterator: the translated placeholder comes first, then the service's customers;
        /// each enumeration queries the service again.
        /// </summary>
        private IEnumerable<Customer> CustomerCollection
        {
            get
            {
                yield return new Customer { Name = "CreditPayments.Customer.Select".GetTranslation() };

                foreach (Customer customer in BrinevexContainer.Resolve<ICustomerService>().GetCustomers())
                {
                    yield return customer;
                }
            }
        }

        private string _searchCustomersText;
        public string SearchCustomersText
        {
            get
            {
                return _searchCustomersText;
            }
            set
            {
                _searchCustomersText = value;
                OnPropertyChanged(nameof(SearchCustomersText));
                OnPropertyChanged(nameof(FilteredCustomers));
            }
        }

        /// <summary>
        /// Case-insensitive match on name or tax number, done by upper-casing both sides. An empty
        /// or null search returns every customer, placeholder included.
        /// </summary>
        public IEnumerable<Customer> FilteredCustomers
        {
            get
            {
                var searchUpperCase = SearchCustomersText?.ToUpper();

                foreach (var item in Customers?.Where(x => string.IsNullOrEmpty(searchUpperCase) ||
                            (x.Name.ToUpper().Contains(searchUpperCase)) ||
                            (x.TaxNumber?.ToUpper().Contains(searchUpperCase) == true)))
                {
                    yield return item;
                }
            }
        }

        private List<PaymentType> _paymentTypes;
        /// <summary>
        /// Only payment types flagged MarkAsPaid are offered; the list is loaded once and cached.
        /// </summary>
        public List<PaymentType> PaymentTypes
        {
            get
            {
                if (_paymentTypes == null && !IsInDesignMode)
                {
                    _paymentTypes = DocumentFacade.Instance.GetPaymentTypes().Where(x => x.MarkAsPaid).ToList();
                }
                return _paymentTypes;
            }
            set
            {
                _paymentTypes = value;
            }
        }
        public bool IsCustomerSelected
        {
            get
            {
                return SelectedCustomer?.Id != null;
            }
        }
        /// <summary>
        /// Gates document loading, the selection check in Save and the reload after saving.
        /// </summary>
        public bool CanLoadDocuments
        {
            get
            {
                return IsCustomerSelected && AutomaticPaymentDistribution == false;
            }
        }

        public decimal SelectedTotal
        {
            get { return selectedTotal; }
            set
            {
                selectedTotal = value;

                OnPropertyChanged(nameof(SelectedTotal));
            }
        }

        private bool? _allDocumentsSelected = false;
        /// <summary>
        /// The setter turns null into false, then sets every enabled row whose state differs;
        /// disabled rows keep their state. SelectedTotal is recomputed afterwards.
        /// </summary>
        public bool? AllDocumentsSelected
        {
            get
            {
                return _allDocumentsSelected;
            }
            set
            {
                _allDocumentsSelected = value ?? false;

                foreach (var document in Documents.Where(x => x.IsEnabled && x.IsSelected != _allDocumentsSelected))
                {
                    document.IsSelected = _allDocumentsSelected.Value;
                }

                UpdateSelectedTotal();

                OnPropertyChanged(nameof(AllDocumentsSelected));
            }
        }

        private void UpdateSelectedTotal()
        {
            // Sums signed balances, so a selected refund lowers the total: a sale of 50 and a
            // refund of -20 give 30.
            SelectedTotal = Documents.Where(x => x.IsSelected).Sum(x => x.Balance);
        }

        private decimal balance;
        private decimal selectedTotal;

        public decimal Balance
        {
            get
            {
                return balance;
            }
            set
            {
                balance = value;
                OnPropertyChanged(nameof(Balance));
            }
        }

        // Actual balance depending on selected mode
        private decimal ActualBalance
        {
            // Save uses this as the upper bound for Payment.Amount.
            get
            {
                return AutomaticPaymentDistribution ? Balance : SelectedTotal;
            }
        }
        #endregion
    }
}
