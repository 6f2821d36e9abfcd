/*
 * Settings page placed in the SystemSettings region at index 999. It hands saving to its view
 * model and disposes the view model on both save and close; Save always reports success.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.Updater.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Updater.Views
{
    /// <summary>
    /// Interaction logic for UpdaterSetings.xaml
    /// </summary>
    [Region("SystemSettings", Index = 999)]
    public partial class UpdaterSetings : UserControl, ISettingsPartialPlugin
    {
        public UpdaterSetings()
        {
            InitializeComponent();
        }

        public void Close()
        {
            viewModel.Dispose();
        }

        public void Initialize()
        {

        }

        public bool Save()
        {
            viewModel.Save();
            viewModel.Dispose();

            return true;
        }
    }
}
