/*
 * Holds a pending show/hide setting for the cash drawer button: Initialize loads it from shared
 * configuration, OnChange edits it, and only Save writes it back.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.ReceiptPrinter
{
    public class CashRegisterButtonBarVisibilityPlugin : IButtonBarSettingsPlugin
    {
        /// <summary>
        /// Looked up on every read, so the label follows the current translation.
        /// </summary>
        public string DisplayName => TranslationService.GetTranslation("ReceiptPrinter.CashDrawer");
        public bool IsVisible { get; set; }

        public void Initialize()
        {
            this.IsVisible = Configuration<Config>.Instance.ShowCashDrawerButton;
        }

        public void OnChange(bool value)
        {
            this.IsVisible = value;
        }

        public void Save()
        {
            Configuration<Config>.Instance.ShowCashDrawerButton = this.IsVisible;
        }
    }
}
