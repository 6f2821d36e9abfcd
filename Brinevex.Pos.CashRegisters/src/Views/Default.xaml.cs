/*
 * Provides the cash register management page: a grid of cash registers held by
 * CashRegistersViewModel, with New, Edit, double-click and Refresh commands. New and Edit open a
 * CashRegisterView in the hosting view's flyout. When that view reports back, the result is merged
 * into the list, a CashRegisterChangedEvent is published and the flyout hides. When the flyout
 * collapses, the view model of its content is disposed. The class also supplies the icon, display
 * name and display index through IManagementPlugin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brinevex.Pos.Management.Core;
using Brinevex.Common.Text;
using Brinevex.Pos.CashRegisters.ViewModels;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.CashRegisters.Views
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    [AccessKey("Management.CashRegisters")]
    public partial class Default : UserControl, IManagementPlugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Default"/> class.
        /// </summary>
        public Default()
        {
            InitializeComponent();
            
            // Translated once at construction; DisplayName has no setter to change it later.
            DisplayName = TranslationService.GetTranslation("CashRegisters");

            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
          
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            Loaded -= OnLoaded;

            // Subscribing is deferred to ApplicationIdle, after the pending loading work, and the
            // Loaded handler detaches itself so the Collapsed listener is added only once.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                View.Flyout.Collapsed += new RoutedEventHandler(OnFlyoutCollapsed);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        #region Event handlers

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // The sender is cast to Flyout; a null cast result or empty content leaves nothing to
            // dispose.
            RemoveFlyoutEventListeners(sender as Brinevex.Wpf.Toolkit.Controls.Flyout);
        }

        private void RemoveFlyoutEventListeners(Brinevex.Wpf.Toolkit.Controls.Flyout flyout)
        { 
            if (flyout?.Content != null)
            {

                ((flyout.Content as FrameworkElement).DataContext as Brinevex.Pos.ViewModels.ViewModelBase).Dispose();
            }
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing null makes ShowCashRegister create a new register, which opens in Create
            // mode.
            ShowCashRegister(null);
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            ShowCashRegister(viewModel.SelectedItem);
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit needs a selection, because ShowCashRegister reloads the selected register by
            // its Id.
            e.CanExecute = this.viewModel.SelectedItem != null;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Refresh();
        }
        #endregion

        #region IManagementPlugin implementation

        private static Geometry _icon;

        static Default()
        {
            // Parsed once for the type and then frozen, which makes the geometry read-only so
            // every instance can share it across threads.
            _icon = Geometry.Parse("m 0,195 0,-25 120,0 120,0 0,25 0,25 -120,0 -120,0 0,-25 z m 130,0 0,-5 -10,0 -10,0 0,5 0,5 10,0 10,0 0,-5 z M 1.2657007,154.75 C 1.5400709,153.5125 7.9504163,127.3 15.510913,96.5 23.071409,65.7 29.725199,38.5875 30.297112,36.25 l 1.039842,-4.25 6.220232,0 6.220232,0 0.699597,-3.75 c 0.384778,-2.0625 2.042568,-7.2375 3.683977,-11.5 L 51.145372,9 71.179675,9 c 18.707274,0 19.983244,0.1159162 19.263464,1.75 -1.520692,3.452358 -5.259881,14.813092 -5.924387,18 l -0.677663,3.25 62.410981,0 62.41098,0 1.03984,4.25 c 0.57191,2.3375 7.2257,29.45 14.7862,60.25 7.56049,30.8 13.97084,57.0125 14.24521,58.25 L 239.23315,157 120,157 0.76684569,157 1.2657007,154.75 Z M 207.62071,132.25 c -0.28274,-0.9625 -0.81315,-3.4375 -1.17868,-5.5 L 205.77742,123 187.88871,123 170,123 l 0,2.375 c 0,1.30625 0.28125,3.78125 0.625,5.5 l 0.625,3.125 18.44239,0 c 17.09335,0 18.40478,-0.12801 17.92832,-1.75 z m -24.93713,-19.27382 c -0.32724,-2.76311 -0.86648,-5.46311 -1.1983,-6 -0.81145,-1.31295 -12.19691,-1.25179 -13.01376,0.0699 -0.35559,0.57534 -0.33992,3.27534 0.0348,6 l 0.68134,4.95391 7.04545,0 7.04545,0 -0.595,-5.02382 z m 21.97113,3.27382 c -0.26404,-0.9625 -0.76476,-3.4375 -1.1127,-5.5 l -0.63264,-3.75 -5.3729,0 c -2.95509,0 -6.15251,-0.29917 -7.10538,-0.66482 -1.56074,-0.59891 -1.66203,-0.13375 -1.0218,4.69255 0.39088,2.94656 0.93525,5.72072 1.20971,6.16482 0.27447,0.4441 3.6528,0.80745 7.5074,0.80745 6.19086,0 6.95238,-0.20413 6.52831,-1.75 z m -24.24449,-20.5 c -0.36227,-2.8875 -0.98719,-5.611914 -1.3887,-6.054253 -0.40151,-0.442339 -3.38311,-0.667339 -6.62577,-0.5 L 166.5,89.5 l 0.20549,4.412814 C 167.02821,100.84309 167.20084,101 174.50306,101 l 6.56583,0 -0.65867,-5.25 z m 21.21049,3.5 c -0.28274,-0.9625 -0.81315,-3.4375 -1.17868,-5.5 l -0.66461,-3.75 -6.79509,0 c -5.93866,0 -6.75082,0.220564 -6.44383,1.75 0.19319,0.9625 0.62145,3.4375 0.95169,5.5 l 0.60044,3.75 7.02207,0 c 6.21686,0 6.96313,-0.20067 6.50801,-1.75 z m -4.62374,-22.5 C 196.98038,75.378591 192.83224,55.537573 192.42403,54.877074 191.77225,53.82248 98.980789,53.713361 97.386643,54.765313 96.774296,55.169391 95.867453,60.3375 95.371437,66.25 L 94.469588,77 145.73479,77 c 28.19587,0 51.26385,-0.1125 51.26218,-0.25 z M 76.177915,49.522312 C 75.730959,39.303045 77.325644,25.5505 79.584521,20.143766 c 0.77121,-1.845929 1.224447,-3.645929 1.007192,-4 C 80.374459,15.789695 74.443217,15.725 67.411176,16 l -12.785529,0.5 -1.825042,5.289204 C 50.444389,28.617816 48.95875,43.119974 49.70435,52.013487 L 50.290074,59 l 13.151181,0 13.151181,0 -0.414521,-9.477688 z");

            _icon.Freeze();
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public object Icon
        {
            get
            {
                return _icon;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Gets the display index.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return 70;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        public string DisplayName { get; }

        #endregion

        #region Privates

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click on a row that is already selected opens the editor;
            // anything else returns without handling the event.
            if (e.ChangedButton != MouseButton.Left ||
                !(sender is DataGridRow) || ((DataGridRow)sender).IsSelected == false)
                return;

            // Marking the event handled stops it from bubbling on to other handlers.
            e.Handled = true;

            ShowCashRegister(viewModel.SelectedItem);
        }

        private void ShowCashRegister(CashRegister cr = null)
        {
            // A null argument gets a fresh register; otherwise the form starts from what the
            // service returns for that Id.
            if(cr == null)
            {
                cr = new CashRegister();
            }
            else
            {
                var service = BrinevexContainer.Resolve<ICashRegisterService>();

                cr = service.GetCashRegister(cr.Id);
            }

            var cashRegisterView = BrinevexContainer.GetInstance<ICashRegisterView>();

            cashRegisterView.CashRegister = cr;
            // A null Id means the register was never saved, which selects Create mode; a stored
            // register selects Edit mode, and its title includes the register's name.
            cashRegisterView.EditMode = cr.Id == null ? EditMode.Create : EditMode.Edit;
            // The handler detaches itself on the first event, so each opened view reports to this
            // page once.
            cashRegisterView.CashRegisterChanged += OnCashRegisterChanged;

            var title = cr.Id == null ? TranslationService.GetTranslation("CashRegisters.New") : string.Format(TranslationService.GetTranslation("CashRegisters.Edit"), cr.Name);

            // The content and title are assigned before Show, so the flyout opens with both
            // already in place.
            this.View.FlyoutContent = cashRegisterView;
            this.View.FlyoutTitle = title;
            View.Flyout.Show();
        }

        private void OnCashRegisterChanged(object sender, CashRegisterChangedEventArgs e)
        {
            (sender as ICashRegisterView).CashRegisterChanged -= OnCashRegisterChanged;

            // A canceled close changes nothing: there is no list update and no published event,
            // but the flyout still hides below.
            if (!e.IsCanceled)
            {
                if(e.EditMode == EditMode.Create)
                {
                    // AddCashRegister appends and selects the new register and shows the created
                    // notification.
                    viewModel.AddCashRegister(e.CashRegister);
                }
                else
                {
                    viewModel.UpdateCashRegister(e.CashRegister);

                    // The grid's item view is then refreshed so its rows redraw from the updated
                    // collection.
                    grid.Items.Refresh();
                }

                // Subscribers to CashRegisterChangedEvent receive the saved register and whether
                // it was created or edited.
                EventAggregator.Instance.GetEvent<CashRegisterChangedEvent>().Publish(new CashRegisterChangedPayload(e.CashRegister, e.EditMode));

                grid.ScrollIntoView(e.CashRegister);
            }

            // Runs for saves and cancels alike.
            View.Flyout.Hide();
        }
        #endregion
    }
}
