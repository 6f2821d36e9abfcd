/*
 * Hosts the payment types management screen as a plugin with a display name, order and icon. New,
 * Edit and Refresh commands route to handlers; New and Edit open a payment type editor resolved
 * from the container inside the host view's flyout. When the editor reports a result, the list
 * view model adds or updates the item and the flyout is hidden; on collapse, the editor's listener
 * is detached and its view model disposed. Close sets a flag so the collapse handler itself is
 * unhooked as well.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.PaymentTypes.ViewModels;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Management.PaymentTypes.Views
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    [AccessKey("Management.PaymentTypes")]
    public partial class Default : UserControl, IManagementPlugin, IVisualPlugin
    {
        /// <summary>
        /// Parsed once for all instances and frozen in the static constructor, which makes the
        /// shared geometry unmodifiable and usable across threads.
        /// </summary>
        private static Geometry icon = Geometry.Parse("M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z");

        static Default()
        {
            icon.Freeze();
        }

        public Default()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Management.PaymentTypes");

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));

            Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so the Collapsed hookup below happens only on the first load.
            Loaded -= OnLoaded;

            // Deferred to application idle priority, so the flyout is reached after pending
            // dispatcher work has run.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                this.View.Flyout.Collapsed += OnFlyoutCollapsed;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            Flyout flyout = sender as Flyout;

            ClearEventListeners(flyout);
        }

        private void ClearEventListeners(Flyout flyout)
        {
            if (flyout != null)
            {
                // Collapsed stays subscribed between edits so each later flyout close is handled;
                // only during Close is the handler removed.
                if (isClosing)
                {
                    flyout.Collapsed -= OnFlyoutCollapsed;
                }

                // Pairs with the subscription made in OpenPaymentTypeVew; flyout content that is
                // not an IPaymentTypeView is left alone.
                IPaymentTypeView userControl = flyout.Content as IPaymentTypeView;

                if (userControl != null)
                {
                    userControl.PaymentTypeChanged -= OnPaymentTypeChanged;
                    ((ViewModelBase)(userControl as FrameworkElement).DataContext).Dispose();
                }
            }
        }

        #region Commands

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            this.EditSelectedItem();
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit is available only while a row is selected, which EditSelectedItem relies on
            // when the command fires.
            e.CanExecute = this.viewModel.SelectedItem != null;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.OnRefresh();
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            // A fresh model has a null Id, so the editor opens in New mode.
            this.OpenPaymentTypeVew(new PaymentType());
        }

        private void OpenPaymentTypeVew(PaymentType paymentType)
        {
            IPaymentTypeView paymentTypeView = BrinevexContainer.GetInstance<IPaymentTypeView>();

            paymentTypeView.PaymentType = paymentType;
            // The Id decides the mode, null meaning new and anything else edit; the title follows
            // the mode and inserts the name for edits.
            paymentTypeView.EditMode = paymentType.Id == null ? EditMode.New : EditMode.Edit;

            this.View.FlyoutContent = paymentTypeView;
            this.View.FlyoutTitle = paymentTypeView.EditMode == EditMode.New ? TranslationService.GetTranslation("Management.PaymentTypes.New") : string.Format(TranslationService.GetTranslation("Management.PaymentTypes.Edit"), paymentType.Name);

            // Subscribed on each opening; ClearEventListeners removes it when the flyout
            // collapses.
            paymentTypeView.PaymentTypeChanged += OnPaymentTypeChanged;

            this.View.Flyout.Show();
        }

        private void OnPaymentTypeChanged(object sender, PaymentTypeChangedEventArgs e)
        {
            // Canceled results skip the list update, but the flyout is hidden either way.
            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.New)
                {
                    this.viewModel.AddPaymentType(e.PaymentType);
                }
                else
                {
                    this.viewModel.UpdatePaymentType(e.PaymentType);
                }
            }

            this.View.Flyout.Hide();
        }

        #endregion

        public int DisplayIndex
        {
            get { return 100; }
        }

        public string DisplayName { get; }

        public object Icon
        {
            get { return icon; }
        }
        private bool isClosing = false;

        public void Close()
        {
            // Set first so ClearEventListeners also detaches the Collapsed handler.
            isClosing = true;

            if (this.View.Flyout != null)
            {
                ClearEventListeners(this.View.Flyout);
            }

            this.ClearCommandAndInputBindings();
            viewModel.Dispose();
        }

        public void Initialize()
        {
        }

        #region Private methods

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Only a left double-click on an already selected row opens the editor; marking
                // the event handled stops it from going further.
                if ((sender is DataGridRow) && (sender as DataGridRow).IsSelected)
                {
                    e.Handled = true;

                    this.EditSelectedItem();
                }
            }
        }

        private void EditSelectedItem()
        {
            var paymentType = viewModel.SelectedItem;

            // The editor receives the object returned by Clone instead of the selected item; after
            // a save, UpdatePaymentType puts it in the selected item's place.
            this.OpenPaymentTypeVew(paymentType.Clone() as PaymentType);
        }

        #endregion
    }
}
