/*
 * A WPF control that lets the user pick a database file, then writes that choice into the shared
 * configuration and requests an application restart. The constructor seeds the path from the
 * current configuration. The file dialog handler changes it through the DatabasePath setter, which
 * notifies bound controls. Resolve saves the configuration and sets the restart variable only when
 * the chosen path differs from the stored one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Storage.Local.Views
{
    public partial class ConnectionSetup : UserControl, INotifyPropertyChanged, Brinevex.Modularity.IPlugin, Brinevex.Pos.Core.IConnectionResolver
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _databasePath;

        public ConnectionSetup()
        {
            InitializeComponent();

            _databasePath = Pos.Core.Configuration<Config>.Instance.DatabasePath;

            // Bindings in the XAML resolve against this control, so they read DatabasePath
            // directly.
            DataContext = this;
        }

        private void OnSelectDatabaseFile(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "Database files (*.db)|*.db|All files (*.*)|*.*";

            // ShowDialog returns a nullable bool, and a null result counts as cancelled.
            if (dlg.ShowDialog() ?? false)
            {
                DatabasePath = dlg.FileName;
            }
        }

        public void Initialize()
        {

        }

        public void Resolve()
        {
            // An unchanged path skips both the save and the restart request.
            if(Pos.Core.Configuration<Config>.Instance.DatabasePath != DatabasePath)
            {
                Pos.Core.Configuration<Config>.Instance.DatabasePath = DatabasePath;
                Pos.Core.Configuration<Config>.Instance.Save();

                Modularity.Infrastructure.BrinevexContainer.Resolve<Pos.Common.WorkflowExecutor>()
                    .Current.SetVariable("Application.Restart", true);
            }
        }

        public string DatabasePath
        {
            get { return _databasePath; }
            set
            {
                // Assigning the same value raises no PropertyChanged event.
                if (value != _databasePath)
                {
                    _databasePath = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DatabasePath)));
                }
            }
        }
    }
}
