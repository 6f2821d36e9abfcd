/*
 * A settings plugin for the "ProductsSettings" region passes the host's save request to the
 * SettingsViewModel in its DataContext. Its Close and Initialize hooks do nothing.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Management.Products.ViewModels;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Settings
{
    [Region("ProductsSettings")]
    public partial class ProductSettings : UserControl, ISettingsPartialPlugin
    {
        SettingsViewModel ViewModel
        {
            get { return DataContext as SettingsViewModel; }
        }

        /// <summary>
        /// The getter-only property is not assigned in the constructor, so it keeps the default of
        /// 0.
        /// </summary>
        public int DisplayIndex { get; }

        public ProductSettings()
        {
            InitializeComponent();
        }

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            // The host receives whatever the view model's Save returns.
            return ViewModel.Save();
        }
    }
}
