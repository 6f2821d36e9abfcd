/*
 * Adds the print stations tab to the management screen, with its commands set up in the
 * constructor. New opens the flyout with an empty station. Edit and a row double-click open it
 * with a fresh copy of the selected station. ShowPrintStation fixes the edit mode and subscribes
 * to the view's save event. OnPrintStationChanged then detaches that handler, adds or updates the
 * row in viewModel, and hides the flyout.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Print.Stations.Models;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Print.Stations.Management.Views
{
    /// <summary>
    /// The print stations tab of the management screen: the list of stations, with New and Edit
    /// opening the station editor in the flyout, whose saves the list takes in.
    /// </summary>
    [MinVersion("1.40.1.0")]
    [ModuleDependency("Brinevex.Pos.Management")]
    [ModuleDependency("Brinevex.Pos.Print.Stations")]
    public partial class Default : UserControl, IManagementPlugin
    {
        public Default()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Print.Stations");

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
            // Edit is enabled only while a row is selected, because EditSelectedItem reads
            // SelectedItem.Id without a null check.
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
        }

        public string DisplayName { get; }

        public int DisplayIndex => 110;

        public object Icon => null;

        public void Initialize()
        {
        }

        public void Close()
        {
            viewModel.Dispose();
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            ShowPrintStation(new PrintStation());
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            EditSelectedItem();
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Refresh();
        }

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left click on a row that is already selected opens the editor, so
            // SelectedItem is that row. Handled stops the click from being processed further.
            if (e.ChangedButton == MouseButton.Left && sender is DataGridRow row && row.IsSelected)
            {
                e.Handled = true;

                EditSelectedItem();
            }
        }

        /// <summary>
        /// Edits a copy read from the service, so closing the flyout unsaved leaves the row as it was.
        /// </summary>
        private void EditSelectedItem()
        {
            ShowPrintStation(BrinevexContainer.Resolve<IPrintStationService>().GetPrintStation(viewModel.SelectedItem.Id));
        }

        private void ShowPrintStation(PrintStation station)
        {
            var view = BrinevexContainer.GetInstance<IPrintStationView>();

            view.PrintStation = station;
            // A new PrintStation() has a null Id, so the New command always gives EditMode.New; a
            // station read with a non-null Id gives Edit.
            view.EditMode = station.Id == null ? EditMode.New : EditMode.Edit;
            view.PrintStationChanged += OnPrintStationChanged;

            View.FlyoutContent = view;
            View.FlyoutTitle = DisplayName;
            View.Flyout.Show();
        }

        private void OnPrintStationChanged(object sender, PrintStationChangedEventArgs e)
        {
            var view = (IPrintStationView)sender;

            // The handler is detached on the first save, so any further PrintStationChanged from
            // the same view is not applied to the list again.
            view.PrintStationChanged -= OnPrintStationChanged;

            // The mode fixed in ShowPrintStation decides whether the saved station is appended as
            // a new row or replaces its existing row.
            if (view.EditMode == EditMode.New)
            {
                viewModel.AddPrintStation(e.PrintStation);
            }
            else
            {
                viewModel.UpdatePrintStation(e.PrintStation);
            }

            View.Flyout.Hide();
        }
    }
}
