/*
 * Editor for a single country, shown in a flyout. Save is enabled while the view model is valid.
 * It raises CountryChanged with the country and edit mode only when the view model's Save returns
 * true. Closing raises the same event with IsCanceled set, and unloading disposes the view model.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Customers.Views
{
    [MapType(typeof(ICountryView))]
    public partial class CountryView : UserControl, ICountryView
    {
        public CountryView()
        {
            InitializeComponent();

            // Save command
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save,
                new ExecutedRoutedEventHandler(OnSave),
                new CanExecuteRoutedEventHandler(CanSave)));

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            // Queued at Input priority, so focus and text selection are applied after the current
            // loading work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbxName.Focus();
                tbxName.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;

            viewModel.Dispose();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // A failed save raises no event, so the flyout stays open for correction.
            if (viewModel.Save())
            {
                CountryChanged?.Invoke(this, new CountryChangedEventEventArgs() { Country = Country, EditMode = EditMode });
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsValid;
        }

        public event EventHandler<CountryChangedEventEventArgs> CountryChanged;

        /// <summary>
        /// Forwards to the view model, so the event reports the country the view model holds at
        /// save time.
        /// </summary>
        public Country Country
        {
            get
            {
                return viewModel.Country;
            }

            set
            {
                viewModel.Country = value;
            }
        }

        /// <summary>
        /// Set by the caller and only echoed back in CountryChanged.
        /// </summary>
        public EditMode EditMode { get; set; }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.CountryChanged?.Invoke(this, new CountryChangedEventEventArgs() { IsCanceled = true, Country = this.Country, EditMode = this.EditMode });
        }
    }
}
