/*
 * Builds the main window from its XAML and binds it to a fresh MainViewModel instance.
 */
using System.Windows;
using Brinevex.Db.ViewModels;

namespace Brinevex.Db
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            DataContext = new MainViewModel();
        }
    }
}
