/*
 * A touch control for choosing a table from floor plans or an open order from a list, or for going
 * on with neither, reporting the result through the bubbling ItemSelected routed event. Setting
 * User hands it to the view model and loads orders. A settings flyout holds a design mode, where
 * the selected table can be moved with the arrow keys and changes are saved through
 * ApplicationCommands.Save. Saving resets every table's occupancy data and loads orders again.
 * Cleanup runs on Unloaded, which disposes the view model and clears the command bindings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.ViewModels;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Wpf.Toolkit;

namespace Brinevex.Pos.Presentation.Controls.Touch
{
    /// <summary>
    /// Interaction logic for TableChooser.xaml
    /// </summary>
    public partial class TableChooser : UserControl
    {
        public event RoutedEventHandler ItemSelected
        {
            add => AddHandler(ItemSelectedEvent, value);
            remove => RemoveHandler(ItemSelectedEvent, value);
        }

        /// <summary>
        /// Bubbling lets a parent container handle the choice; for a table or order pick, the
        /// raised args carry a FloorPlanTableViewModel as their source.
        /// </summary>
        public static readonly RoutedEvent ItemSelectedEvent =
            EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(TableChooser));

        public static readonly DependencyProperty UserProperty = DependencyProperty.Register("User", typeof(User),
            typeof(TableChooser), new PropertyMetadata(null, OnUserChanged));

        public User User
        {
            get => (User)GetValue(UserProperty);
            set => SetValue(UserProperty, value);

        }

        public TableChooser()
        {
            this.InitializeComponent();

            // Save is bound and unload cleanup is hooked only outside the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
                this.Unloaded += OnUnloaded;
            }
        }

        private static void OnUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null user is ignored, so clearing User leaves the view model's previous user and
            // orders in place.
            if (e.NewValue != null)
            {
                var control = d as TableChooser;

                control.viewModel.User = e.NewValue as User;

                control.viewModel.LoadOrders();
            }
        }

        /// <summary>
        /// The table under the dragged ContentPresenter becomes SelectedItem, which OnKeyDown then
        /// moves.
        /// </summary>
        private void OnDrag(object sender, RoutedEventArgs e)
        {
            viewModel.SelectedItem = (e.OriginalSource as ContentPresenter).Content as FloorPlanTableViewModel;
        }

        private void OnTableSelected(object sender, RoutedEventArgs e)
        {
            var vm = (e.OriginalSource as Button).DataContext as FloorPlanTableViewModel;

            // For a table held by another user, the owner is the user of the order whose
            // OrderNumber matches the table name, ignoring case, shown as "?" when none matches;
            // any answer other than Yes cancels the selection.
            if (vm.IsOccupiedByOtherUser)
            {
                var tableOwner = viewModel.Orders.Where(x => x.OrderNumber.Equals(vm.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.User?.FullName;

                if (viewModel.ShowDialog(string.Format(TranslationService.GetTranslation("FloorPlans.Table.Unavailable"), vm.Name, tableOwner ?? "?"), TranslationService.GetTranslation("FloorPlans.Table.Unavailable.Title"), MessageBoxButton.YesNo, DialogType.Warning) != true) return;
            }

            this.RaiseEvent(new RoutedEventArgs(TableChooser.ItemSelectedEvent, vm));
        }

        private void OnShowSettings(object sender, RoutedEventArgs e)
        {
            flyout.IsOpen = true;
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // The hide-keyboard message is deferred until the dispatcher is idle rather than
            // published at once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));
            }),
            DispatcherPriority.ApplicationIdle);

            // In design mode focus goes to the main tab control, both directly and as the logical
            // focus in this control's focus scope.
            if (viewModel.IsDesignEnabled)
            {
                tabControlMain.Focus();

                FocusManager.SetFocusedElement(this, tabControlMain);
            }
        }

        private void OnDesignUnchecked(object sender, RoutedEventArgs e)
        {
            EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removing this handler first means the cleanup below runs once; afterwards Save is no
            // longer bound, even if the control is shown again.
            this.Unloaded -= OnUnloaded;

            this.contentGrid.KeyDown -= OnKeyDown;

            this.viewModel.Dispose();

            this.CommandBindings.Clear();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing changes unless the view model reports a successful save.
            if (viewModel.OnSave())
            {
                flyout.IsOpen = false;

                // Every table's occupancy, ownership and total are cleared before LoadOrders runs
                // again.
                foreach (FloorPlanViewModel floor in viewModel.Items)
                {
                    foreach (var table in floor.Items)
                    {
                        table.IsOccupied = false;
                        table.IsOwner = false;
                        table.Total = 0;
                    }
                }

                viewModel.LoadOrders();
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys move the selected table only in design mode; with Shift held the step is
            // 5, otherwise 1, so Shift+Left at X = 100 gives X = 95. Up lowers Y and Down raises
            // it. Other keys stay unhandled and keep routing.
            if (viewModel.IsDesignEnabled && viewModel.SelectedItem != null)
            {
                int step = System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) ? 5 : 1;

                switch (e.Key)
                {
                    case Key.Left:

                        viewModel.SelectedItem.X -= step;
                        e.Handled = true;

                        break;
                    case Key.Right:

                        viewModel.SelectedItem.X += step;
                        e.Handled = true;

                        break;
                    case Key.Up:

                        viewModel.SelectedItem.Y -= step;
                        e.Handled = true;

                        break;
                    case Key.Down:

                        viewModel.SelectedItem.Y += step;
                        e.Handled = true;

                        break;
                }
            }
        }

        private void OnOrderSelected(object sender, RoutedEventArgs e)
        {
            this.SelectOrderFromList();
        }

        private void OnShowOpenOrders(object sender, EventArgs e)
        {
            flyout.IsOpen = false;
        }

        private void OnNewTableAdded(object sender, RoutedEventArgs e)
        {
            this.FocusTextBox("tbxTableName");
        }

        private void OnFloorPlanRename(object sender, RoutedEventArgs e)
        {
            this.FocusTextBox("tbxFloorPlanName");
        }

        /// <summary>
        /// Looks up a named TextBox inside designContentControl and focuses it; nothing happens
        /// when it isn't found.
        /// </summary>
        private void FocusTextBox(string elementName)
        {
            // Loaded priority runs the lookup after pending layout, so a newly added table or
            // floor plan editor can be in the visual tree.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var textbox = Brinevex.Wpf.Toolkit.VisualHelper.GetVisualChild<TextBox>(designContentControl, elementName);

                if (textbox != null)
                {
                    textbox.Focus();
                }
            }),
            System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void HideFlyout(object sender, RoutedEventArgs e)
        {
            flyout.IsOpen = false;
        }

        private void OnOrderRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectOrderFromList();
        }

        /// <summary>
        /// Wraps the selected order's number as the name of a new table view model, so listeners
        /// get the same type as for a table pick; an OrderTotal must be selected.
        /// </summary>
        private void SelectOrderFromList()
        {
            this.RaiseEvent(new RoutedEventArgs(TableChooser.ItemSelectedEvent, new FloorPlanTableViewModel(new FloorPlanTable()
            {
                Name = (lstOrders.SelectedItem as OrderTotal).OrderNumber
            })));
        }

        private void OnDesignCanceled(object sender, RoutedEventArgs e)
        {
            EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));
        }

        /// <summary>
        /// Raises ItemSelected without a source argument, unlike the table and order picks.
        /// </summary>
        private void OnNextOrder(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(TableChooser.ItemSelectedEvent));
        }

        /// <summary>
        /// Handled in the preview phase, so Return with a selected order acts like a double-click
        /// on the row and the grid never gets the key.
        /// </summary>
        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (lstOrders.SelectedItem != null)
            {
                if (e.Key.Equals(Key.Return) || e.Key.Equals(Key.Return))
                {
                    e.Handled = true;

                    SelectOrderFromList();
                }
            }
        }

        /// <summary>
        /// Same event as OnNextOrder, here with an explicit null source.
        /// </summary>
        private void OnContinueWithoutSelection(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(TableChooser.ItemSelectedEvent, null));
        }
    }
}
