/*
 * Editor control for a single print station, bound to a view model element named viewModel. The
 * constructor wires the Save command, enabled only while viewModel.IsValid holds. A successful
 * save raises PrintStationChanged carrying the current station, and unloading disposes the view
 * model once.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Print.Stations.Management.Views
{
    /// <summary>
    /// The editor of one print station, shown in the print stations tab's flyout; a save is
    /// reported through PrintStationChanged.
    /// </summary>
    [MapType(typeof(IPrintStationView))]
    public partial class PrintStationView : UserControl, IPrintStationView
    {
        public PrintStationView()
        {
            InitializeComponent();

            // Binding Save on the control lets the command reach OnSave and CanSave from any
            // element inside it.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            Unloaded += OnUnloaded;
        }

        public event EventHandler<PrintStationChangedEventArgs> PrintStationChanged;

        public EditMode EditMode { get; set; }

        /// <summary>
        /// Not stored here; reads and writes go straight to the view model, so it should be set
        /// after InitializeComponent has created viewModel.
        /// </summary>
        public PrintStation PrintStation
        {
            get { return viewModel.PrintStation; }
            set { viewModel.PrintStation = value; }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means a later unload of the same control does not dispose the view
            // model again.
            Unloaded -= OnUnloaded;

            viewModel.Dispose();
        }

        /// <summary>
        /// The event is raised only when viewModel.Save reports success, so listeners never see an
        /// unsaved station.
        /// </summary>
        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            if (viewModel.Save())
            {
                PrintStationChanged?.Invoke(this, new PrintStationChangedEventArgs(PrintStation));
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsValid;
        }
    }
}
