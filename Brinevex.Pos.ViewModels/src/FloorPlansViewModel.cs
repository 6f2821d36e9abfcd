using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the floor plans: the tables with the state of their orders for a user, and
    /// the design mode in which tables are added, renamed and moved.
    /// </summary>
    public class FloorPlansViewModel : ViewModelBase
    {
        private User _user;
        private bool _isDesignEnabled;
        private FloorPlanViewModel _selectedFloorPlan;
        private FloorPlanTableViewModel _selectedItem;
        private List<OrderTotal> _orders = new List<OrderTotal>();

        public FloorPlansViewModel()
        {
            AddTable = new RelayCommand(x => OnAddTable(), x => IsDesignEnabled && SelectedFloorPlan != null);

            if (!IsInDesignMode)
            {
                LoadFloorPlans();
            }
        }

        public RelayCommand AddTable { get; }

        public ObservableCollection<FloorPlanViewModel> Items { get; } = new ObservableCollection<FloorPlanViewModel>();

        public FloorPlanViewModel SelectedFloorPlan
        {
            get => _selectedFloorPlan;
            set
            {
                _selectedFloorPlan = value;
                OnPropertyChanged(nameof(SelectedFloorPlan));
            }
        }

        public FloorPlanTableViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// The user whose tables count as own.
        /// </summary>
        public User User
        {
            get => _user;
            set
            {
                _user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Open orders of all users.
        /// </summary>
        public List<OrderTotal> Orders
        {
            get => _orders;
            private set
            {
                _orders = value;
                OnPropertyChanged(nameof(Orders));
            }
        }

        /// <summary>
        /// Design mode needs the floor plans design key. Leaving it drops unsaved changes.
        /// </summary>
        public bool IsDesignEnabled
        {
            get => _isDesignEnabled;
            set
            {
                if (value && !Singleton<UserFacade>.Instance.IsAuthorized(Constants.SECURITY_KEY_FLOOR_PLANS_DESIGN))
                {
                    ShowNotification(TranslationService.GetTranslation("Security.AccessDenied"), NotificationMessageType.Warning);
                    value = false;
                }
                else if (!value && _isDesignEnabled)
                {
                    LoadFloorPlans();
                    LoadOrders();
                }

                _isDesignEnabled = value;
                OnPropertyChanged(nameof(IsDesignEnabled));
            }
        }

        /// <summary>
        /// Marks each table by the order whose number is the table's name, ignoring case.
        /// </summary>
        public void LoadOrders()
        {
            Orders = OrderFacade.Instance.GetOrdersTotals().ToList();

            foreach (var table in Items.SelectMany(x => x.Items))
            {
                var order = Orders.FirstOrDefault(x => string.Equals(x.OrderNumber, table.Name, StringComparison.OrdinalIgnoreCase));

                table.IsOccupied = order != null;
                table.IsOwner = order?.User?.Id != null && User?.Id != null && order.User.Id.Equals(User.Id);
                table.Total = order?.Total ?? 0;
            }
        }

        /// <summary>
        /// Saves the floor plans and leaves design mode; false when saving failed.
        /// </summary>
        public bool OnSave()
        {
            try
            {
                FloorPlanFacade.Instance.Save(new FloorPlanUpdateRequest { FloorPlans = Items.Select(x => x.Model).ToList() });

                IsDesignEnabled = false;

                return true;
            }
            catch (Exception ex)
            {
                ShowNotification(ex.Message, NotificationMessageType.Error);

                return false;
            }
        }

        private void LoadFloorPlans()
        {
            var selectedId = SelectedFloorPlan?.Model.Id;

            Items.Clear();

            foreach (var floorPlan in FloorPlanFacade.Instance.GetFloorPlans())
            {
                Items.Add(new FloorPlanViewModel(floorPlan));
            }

            SelectedFloorPlan = Items.FirstOrDefault(x => x.Model.Id != null && x.Model.Id.Equals(selectedId)) ?? Items.FirstOrDefault();
            SelectedItem = null;
        }

        /// <summary>
        /// Adds a table named after the next free number and selects it.
        /// </summary>
        private void OnAddTable()
        {
            var names = Items.SelectMany(x => x.Items).Select(x => x.Name).ToList();
            var number = 1;

            while (names.Contains(number.ToString()))
            {
                number++;
            }

            var table = new FloorPlanTable { Name = number.ToString(), X = 10, Y = 10, Width = 80, Height = 80 };
            var viewModel = new FloorPlanTableViewModel(table);

            SelectedFloorPlan.Model.Items.Add(table);
            SelectedFloorPlan.Items.Add(viewModel);
            SelectedItem = viewModel;
        }
    }
}
