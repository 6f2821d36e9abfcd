using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the main window and the sales screen: the current order, the product tiles,
    /// the search box and the notifications. Its commands take the named transitions of the main
    /// view task.
    /// </summary>
    public class MainViewModel : WorkflowViewModel
    {
        private OrderViewModel _order;
        private OrderItem _selectedItem;
        private string _barCode;
        private ProductSearchType _searchType = ApplicationData.Instance.ProductSearchType;
        private ProductGroup currentGroup;
        private IEnumerable<PosItem> _posItems = new List<PosItem>();
        private double _orderListWidth = 400;
        private double _layoutRightColumnWidth = 300;
        private List<PaymentType> _paymentTypes;

        public MainViewModel()
        {
            if (IsInDesignMode)
            {
                return;
            }

            SetDiscount = new RelayCommand(x => OnSetDiscount(), x => HasItems);
            SearchProducts = new RelayCommand(x => OnSearchProducts());
            ChangeQuantity = new RelayCommand(x => OnChangeQuantity(), x => SelectedItem != null && !SelectedItem.IsCanceled);
            Comment = new RelayCommand(x => OnComment(), x => SelectedItem != null && !SelectedItem.IsCanceled);
            Estimate = new RelayCommand(x => OnContinue("Estimate"), x => HasItems && !Order.Model.IsLocked);
            EstimateClear = new RelayCommand(x => OnContinue("EstimateClear"), x => Order?.Model?.IsLocked == true);
            DeleteOrder = new RelayCommand(x => OnContinue("DeleteOrder"), x => Order?.Model?.Id != null);
            Settings = new RelayCommand(x => EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload("/Brinevex.Pos.Presentation;component/Views/Settings.xaml")), null, Constants.SECURITY_KEY_SETTINGS);
            Transfer = new RelayCommand(x => OnContinue("Transfer"), x => HasItems);
            NewOrder = new RelayCommand(x => OnNewOrder());
            CreateOrderCommand = new RelayCommand(x => OnContinue("CreateOrder"));
            SaveOrder = new RelayCommand(x => OnContinue("Save"));
            Continue = new RelayCommand(x => OnContinue(x as string));
            OpenOrders = new RelayCommand(x => OnContinue("OpenOrders"), null, Constants.SECURITY_KEY_OPEN_ORDERS);
            Invoices = new RelayCommand(x => OnContinue("Invoices"), null, Constants.SECURITY_KEY_SALES_HISTORY);
            Refund = new RelayCommand(x => OnContinue("Refund"), null, Constants.SECURITY_KEY_REFUND);
            CloseDay = new RelayCommand(x => OnCloseDay(CloseDayOption.CloseBusinessDay));
            ClockOut = new RelayCommand(x => OnCloseDay(CloseDayOption.ClockOut));
            PaymentCommand = new RelayCommand(x => OnPayment(x as PaymentType), x => HasItems);
            QuickPaymentCommand = new RelayCommand(x => OnPayment(x as PaymentType), x => HasItems);
            ToggleSearchType = new RelayCommand(x => SearchType = (ProductSearchType)(((int)SearchType + 1) % 4));
            ItemSelectCommand = new RelayCommand(x => OnItemSelected(x as Product));
            NavigationCommand = new RelayCommand(x => ShowGroup(x is NavigationItem ? ((PosItem)x).Group : x as ProductGroup));
            FindProduct = new RelayCommand(x => FindProductByBarcodeOrCode(x as string));
            ClearSearch = new RelayCommand(x => BarCode = null);

            EventAggregator.Instance.GetEvent<NotificationEvent>().Subscribe(OnNotification);
        }

        public ObservableCollection<Notification> Notifications { get; } = new ObservableCollection<Notification>();

        public RelayCommand SetDiscount { get; }
        public RelayCommand SearchProducts { get; }
        public RelayCommand ChangeQuantity { get; }
        /// <summary>
        /// The comment of the selected line.
        /// </summary>
        public RelayCommand Comment { get; }
        public RelayCommand Estimate { get; }
        public RelayCommand EstimateClear { get; }
        public RelayCommand DeleteOrder { get; }
        /// <summary>
        /// Opens the settings over the main view; closing them shows the main view again.
        /// </summary>
        public RelayCommand Settings { get; }
        public RelayCommand Transfer { get; }
        public RelayCommand NewOrder { get; }
        public RelayCommand CreateOrderCommand { get; }
        public RelayCommand SaveOrder { get; }
        /// <summary>
        /// Takes the main screen's transition named by the parameter (Logout, ...).
        /// </summary>
        public RelayCommand Continue { get; }
        public RelayCommand OpenOrders { get; }
        public RelayCommand Invoices { get; }
        public RelayCommand Refund { get; }
        public RelayCommand CloseDay { get; }
        public RelayCommand ClockOut { get; }
        public RelayCommand PaymentCommand { get; }
        public RelayCommand QuickPaymentCommand { get; }
        public RelayCommand ToggleSearchType { get; }
        public RelayCommand ItemSelectCommand { get; }
        public RelayCommand NavigationCommand { get; }

        /// <summary>
        /// Finds the product whose barcode or code is the parameter text.
        /// </summary>
        public RelayCommand FindProduct { get; }

        public RelayCommand ClearSearch { get; }

        public OrderViewModel Order
        {
            get => _order;
            private set
            {
                _order?.Dispose();
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        public OrderItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private bool HasItems => Order?.Model.HasItems == true;

        /// <summary>
        /// Tiles of the shown group, or the products matching the search text.
        /// </summary>
        public IEnumerable<PosItem> PosItems
        {
            get => _posItems;
            private set
            {
                _posItems = value;
                OnPropertyChanged(nameof(PosItems));
            }
        }

        public List<PaymentType> PaymentTypes => _paymentTypes ??= BrinevexContainer.Resolve<IDocumentService>().GetPaymentTypes()
            .Where(x => x.IsEnabled).OrderBy(x => x.Ordinal).ToList();

        /// <summary>
        /// The first enabled payment type by ordinal.
        /// </summary>
        public PaymentType DefaultPaymentType => PaymentTypes.FirstOrDefault();

        public IEnumerable<QuickPaymentTypeViewModel> QuickPaymentTypes => PaymentTypes.Where(x => x.IsQuickPayment)
            .Select(x => new QuickPaymentTypeViewModel(x, x == DefaultPaymentType)).ToList();

        public double OrderListWidth
        {
            get => _orderListWidth;
            set
            {
                _orderListWidth = Math.Max(0, value);
                OnPropertyChanged(nameof(OrderListWidth));
            }
        }

        public double LayoutRightColumnWidth
        {
            get => _layoutRightColumnWidth;
            set
            {
                _layoutRightColumnWidth = Math.Max(0, value);
                OnPropertyChanged(nameof(LayoutRightColumnWidth));
            }
        }

        public ProductSearchType SearchType
        {
            get => _searchType;
            set
            {
                _searchType = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsSearchByBarcode
        {
            get => SearchType == ProductSearchType.Barcode;
            set { if (value) SearchType = ProductSearchType.Barcode; }
        }

        public bool IsSearchByCode
        {
            get => SearchType == ProductSearchType.Code;
            set { if (value) SearchType = ProductSearchType.Code; }
        }

        /// <summary>
        /// The tiles follow the typed name.
        /// </summary>
        public bool IsSearchByNameEnabled
        {
            get => SearchType == ProductSearchType.Name;
            set { if (value) SearchType = ProductSearchType.Name; }
        }

        /// <summary>
        /// Search over name, code and barcode: the tiles follow the typed text, and Return finds
        /// the product by barcode or code.
        /// </summary>
        public bool IsWildcardSearchEnabled => SearchType == ProductSearchType.All;

        /// <summary>
        /// Text of the search box; while typing is followed, the tiles show the matching products.
        /// </summary>
        public string BarCode
        {
            get => _barCode;
            set
            {
                _barCode = value;
                OnPropertyChanged(nameof(BarCode));

                if (IsSearchByNameEnabled || IsWildcardSearchEnabled)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        ShowGroup(currentGroup);
                    }
                    else
                    {
                        PosItems = ProductFacade.Instance.ProductList.Where(x => x.IsEnabled && x.IsMatch(value, SearchType)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the order of the current workflow's "Order" variable.
        /// </summary>
        public void ReloadCurrentOrder()
        {
            var order = Executor.Current?.GetVariable<Order>("Order");

            if (order != null && order != Order?.Model)
            {
                Order = new OrderViewModel(order);
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Loads the order named by the "OrderNumber" variable again; with no number a new order
        /// is started.
        /// </summary>
        public void LoadCurrentOrder()
        {
            OnContinue("Reload");
        }

        /// <summary>
        /// Shows the tiles of the current group again and clears the search.
        /// </summary>
        public void OnReload()
        {
            _barCode = null;
            OnPropertyChanged(nameof(BarCode));
            ShowGroup(currentGroup);
            Order?.Refresh();
        }

        /// <summary>
        /// Removes the selected void line; only a line not yet saved can be taken back.
        /// </summary>
        public void UndoVoid()
        {
            if (SelectedItem != null && SelectedItem.IsNew)
            {
                Order.Model.Remove(SelectedItem);
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Removes a line that is not saved yet; a saved line is voided through the void workflow.
        /// </summary>
        /// <summary>
        /// Hands the closing workflows what they read: the option and the business day's shift
        /// reports, only the signed-in user's when clocking out.
        /// </summary>
        private void OnCloseDay(CloseDayOption option)
        {
            var reports = BrinevexContainer.Resolve<IDocumentService>().GetShiftReports(BusinessDay).ToList();

            if (option == CloseDayOption.ClockOut)
            {
                reports = reports.Where(x => x.User.Id.Equals(Session.Get<User>().Id)).ToList();
            }

            Executor.Current.SetVariable("ClosingDayOption", option);
            Executor.Current.SetVariable("ShiftReports", reports);
            OnContinue(option == CloseDayOption.ClockOut ? "ClockOut" : "CloseDay");
        }

        public void OnDeleteSelectedItem()
        {
            if (SelectedItem.IsNew)
            {
                Order.Model.Remove(SelectedItem);
                SelectedItem = null;
                return;
            }

            // The void is a negative copy of the line, added beside it; ClearVoidItemsTask and
            // RemoveVoidedItemsTask net the two.
            Executor.Current.SetVariable("Items", new List<OrderItem> { (OrderItem)SelectedItem.Clone() });
            OnContinue("Void");
        }

        public void FindProductByBarcodeOrCode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Product product = null;

            if (SearchType != ProductSearchType.Code)
            {
                ProductFacade.Instance.BarCodes.TryGetValue(text, out product);
            }

            if (product == null && SearchType != ProductSearchType.Barcode)
            {
                ProductFacade.Instance.Products.TryGetValue(text.ToUpper(), out product);
            }

            if (product == null)
            {
                ShowNotification(string.Format(TranslationService.GetTranslation("Order.Products.NotFound"), text), NotificationMessageType.Warning);
                return;
            }

            BarCode = null;
            OnItemSelected(product);
        }

        private void ShowGroup(ProductGroup group)
        {
            currentGroup = group;

            var items = new List<PosItem>();

            if (group == null)
            {
                items.AddRange(ProductFacade.Instance.ProductGroups.Values.Where(x => x.Group == null));
                items.AddRange(ProductFacade.Instance.ProductList.Where(x => x.Group == null && x.IsEnabled));
            }
            else
            {
                items.Add(new NavigationItem { Name = "..", Group = group.Group });
                items.AddRange(group.Items.Where(x => !(x is Product product) || product.IsEnabled));
            }

            PosItems = items.OrderBy(x => x is NavigationItem ? 0 : 1).ThenBy(x => x.Rank).ToList();
        }

        private void OnItemSelected(Product product)
        {
            if (product == null || Order == null)
            {
                return;
            }

            Executor.Current.SetVariable("Items", null);
            Executor.Current.SetVariable("Item", new OrderItem
            {
                Product = product,
                Price = product.Price,
                Quantity = ApplicationData.Instance.DefaultQuantity,
                Taxes = new TaxList(product.Taxes),
                RoundNumber = Order.Model.RoundNumber
            });

            OnContinue("Item");
        }

        private void OnChangeQuantity()
        {
            Executor.Current.SetVariable("Item", SelectedItem);
            Executor.Current.SetVariable("SELECTED_ITEM", SelectedItem);
            OnContinue("Quantity");
        }

        private void OnComment()
        {
            Executor.Current.SetVariable("Item", SelectedItem);
            OnContinue("Comment");
        }

        private void OnNewOrder()
        {
            Executor.Current.SetVariable("OrderNumber", null);
            LoadCurrentOrder();
        }

        /// <summary>
        /// With a payment type the whole total is paid with it at once; without one the payment
        /// screen opens.
        /// </summary>
        private void OnPayment(PaymentType paymentType)
        {
            Executor.Current.SetVariable("PAYMENTS", paymentType == null ? null : new List<Payment> { new Payment(paymentType, Order.Model.TotalToPay) });
            Executor.Current.SetVariable("QuickPayment", paymentType != null);

            OnContinue("Payment");
        }

        /// <summary>
        /// The product chosen in the product search goes onto the order.
        /// </summary>
        private void OnSearchProducts()
        {
            var dialog = BrinevexContainer.GetInstance<IProductSearchDialog>();

            if (ShowDialog(dialog) == true)
            {
                OnItemSelected(dialog.SelectedProduct);
            }
        }

        private void OnSetDiscount()
        {
            var dialog = BrinevexContainer.GetInstance<IDiscountDialog>();
            dialog.Order = Order.Model;
            dialog.SelectedItem = SelectedItem;

            ShowDialog(dialog);

            Order.Refresh();
        }

        private void OnNotification(Notification notification)
        {
            Dispatcher.Invoke(() => Notifications.Add(notification));
        }

        protected override void OnDisposing()
        {
            EventAggregator.Instance.GetEvent<NotificationEvent>().Unsubscribe(OnNotification);
            Order = null;
        }
    }
}
