/*
 * Adds a dual-currency page to the settings screen and passes saving and cleanup to its view
 * model.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.DualCurrency.ViewModels;
using System.Windows.Controls;

namespace Brinevex.Pos.DualCurrency.Views
{
    public partial class DualCurrencyReceiptSettings : UserControl, ISettingsPlugin
    {
        /// <summary>
        /// Static, so all instances share one title, and each new instance overwrites it with the
        /// translation current at construction.
        /// </summary>
        private static string _name;

        public DualCurrencyReceiptSettings()
        {
            InitializeComponent();
            _name = TranslationService.GetTranslation("DualCurrency.Settings");
        }

        public string DisplayName
        {
            get
            {
                return _name;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return 100;
            }
        }

        public bool IsRestartRequired
        {
            get
            {
                // No restart is asked for; CurrencyFormatter rebuilds its culture once the module
                // receives a settings-changed event.
                return false;
            }
        }

        public bool IsDataConnectionChanged
        {
            get
            {
                return false;
            }
        }

        public bool AllowSaveAfterDataConnectionChange
        {
            get
            {
                return false;
            }
        }

        public void Close()
        {
            // Disposes the view model that Save also uses, so the page should not be saved after
            // Close.
            viewModel.Dispose();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Reports success whatever the view model's Save does; a failure can only show up as an
        /// exception.
        /// </summary>
        public bool Save()
        {
            viewModel.Save();

            return true;
        }
    }
}
