/*
 * Hosts the edit form for one cash register inside a flyout, forwarding the CashRegister property
 * to its view model and to each ICashRegisterPlugin found in the plugin presenter. The Save
 * command is enabled while the view model is valid. A successful save lets each plugin save and
 * then raises CashRegisterChanged with the edit mode, while closing raises it with IsCanceled set.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.CashRegisters.Views
{
    /// <summary>
    /// Interaction logic for CashRegisterView.xaml
    /// </summary>
    [MapType(typeof(ICashRegisterView))]
    public partial class CashRegisterView : UserControl, ICashRegisterView
    {
        /// <summary>
        /// Occurs when the cash register is saved or editing is canceled.
        /// </summary>
        public event EventHandler<CashRegisterChangedEventArgs> CashRegisterChanged;

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>
        /// The edit mode.
        /// </value>
        public EditMode EditMode { get; set; }

        /// <summary>
        /// Yields only the presenter items that implement ICashRegisterPlugin and skips any other
        /// content.
        /// </summary>
        private IEnumerable<ICashRegisterPlugin> Plugins
        {
            get
            {
                foreach (var plugin in cashRegisterPluginPresenter.Items)
                {
                    if (plugin is ICashRegisterPlugin)
                        yield return plugin as ICashRegisterPlugin;
                }
            }
        }

        /// <summary>
        /// Gets or sets the cash register.
        /// </summary>
        /// <value>
        /// The cash register.
        /// </value>
        public CashRegister CashRegister
        {
            get
            {
                return viewModel.CashRegister;
            }
            set
            {
                viewModel.CashRegister = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CashRegisterView"/> class.
        /// </summary>
        public CashRegisterView()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first makes this setup run only on the first load.
            Loaded -= OnLoaded;

            // Focus is queued at Input priority so it runs after the current load work, and it
            // selects the name text so it can be overwritten at once.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbxName.Focus();
                tbxName.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);

            ForEachPlugin(plugin =>
            {
                // Plugins receive the register here, so CashRegister must be set before the view
                // loads for them to get it.
                plugin.CashRegister = viewModel.CashRegister;
            });
        }

        private void ForEachPlugin(Action<ICashRegisterPlugin> callback)
        {
            foreach (var plugin in Plugins)
            {
                callback(plugin);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;

            // The view model is disposed when the view leaves the tree, and the handler detaches
            // so this happens once.
            viewModel.Dispose();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Plugins save only after the view model has stored the register; a failed validation
            // or service call skips both the plugins and the event.
            if(this.viewModel.Save())
            {
                ForEachPlugin(plugin =>
                {
                    plugin.Save();
                });

                this.CashRegisterChanged?.Invoke(this, new CashRegisterChangedEventArgs(CashRegister) { EditMode = EditMode });
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.viewModel.IsValid;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.CashRegisterChanged?.Invoke(this, new CashRegisterChangedEventArgs(CashRegister) { IsCanceled = true, EditMode = EditMode });
        }
    }
}
