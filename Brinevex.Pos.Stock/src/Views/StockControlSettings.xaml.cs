/*
 * Settings panel for the stock-control switch. The constructor copies the configured value into a
 * local property that the view binds to through DataContext = this. Save writes that value back
 * and persists the configuration, so edits stay local until Save is called, and Close leaves the
 * configuration unchanged.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.Stock.Views
{
    [Region("Settings.Order.Items")]
    public partial class StockControlSettings : UserControl, ISettingsPartialPlugin
    {
        public StockControlSettings()
        {
            InitializeComponent();

            IsStockControlEnabled = Configuration<Config>.Instance.IsStockControlEnabled;
            this.DataContext = this;
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            Configuration<Config>.Instance.IsStockControlEnabled = IsStockControlEnabled;

            Configuration<Config>.Instance.Save();

            return true;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Raises no change notification. It is set once, before DataContext is assigned, so the
        /// first binding reads the configured value.
        /// </summary>
        public bool IsStockControlEnabled
        {
            get;
            set;
        }
    }
}
