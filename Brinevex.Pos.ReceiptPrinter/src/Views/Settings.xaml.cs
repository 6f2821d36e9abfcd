/*
 * Hosts the receipt printer settings page as an embedded settings plugin in the PrintSettings
 * region. The constructor collapses the receipt number and decimal places rows when their features
 * are disabled. Save and Close forward to the SettingsViewModel set as DataContext, and the
 * pattern buttons insert placeholders into the address box.
 */
using Brinevex.Common.Text;
using Brinevex.FeatureAccessManagement;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.ReceiptPrinter.Views
{
    [Region("PrintSettings")]
    public partial class Settings : UserControl, IEmbeddedSettingsPlugin
    {
        #region Members

        /// <summary>
        /// Static, so every construction overwrites the one name shared by all instances with a
        /// fresh translation.
        /// </summary>
        private static string _name;

        #endregion

        #region Constructor

        public Settings()
        {
            InitializeComponent();

            _name = TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customize");

            if (!FeatureAccessChecker.IsEnabled("Settings.ReceiptCounterChange"))
            {
                // A zero pixel height hides the row; an Auto row would still size to its
                // controls.
                this.rowReceiptNumber.Height = new System.Windows.GridLength(0);
            }

            if (!FeatureAccessChecker.IsEnabled("Settings.Format.DecimalPlaces"))
            {
                this.rowDecimalPlaces.Height = new System.Windows.GridLength(0);
            }
        }

        #endregion

        #region IPlugin Members

        public int DisplayIndex
        {
            get
            {
                return 0;
            }
        }

        public string DisplayName
        {
            get
            {
                return _name;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// DataContext must be a SettingsViewModel; otherwise the as-cast yields null and the call
        /// throws.
        /// </summary>
        public void Close()
        {
            (this.DataContext as ViewModels.SettingsViewModel).Dispose();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Always reports success once the view model has saved. An exception from the view model's
        /// Save propagates instead.
        /// </summary>
        public bool Save()
        {
            (this.DataContext as ViewModels.SettingsViewModel).Save();

            return true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Expects the sender to be the counter TextBox; it is focused whenever its visibility
        /// changes.
        /// </summary>
        private void OnCounterVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as TextBox).Focus();
            Keyboard.Focus(sender as TextBox); // For moving cursor to end of TextBox  (if focusing not honored)
        }

        private void OnOpenRegionalSettings(object sender, RoutedEventArgs e)
        {
            // Starts control.exe with intl.cpl, which opens the Windows Region settings applet.
            System.Diagnostics.Process.Start("control", "intl.cpl");
        }

        /// <summary>
        /// Acts only while the address box has focus. The button's text has each double underscore
        /// collapsed to one, because in WPF content a double underscore shows a literal underscore.
        /// The text is then inserted at the caret and the caret is moved past it. For example,
        /// inserting "X_Y" at caret 4 leaves the caret at 7.
        /// </summary>
        private void OnAddressPatternClick(object sender, RoutedEventArgs e)
        {
            if (this.addressBox.IsFocused)
            {
                var foreignKey = (sender as Button)?.Content as string;

                foreignKey = foreignKey?.Replace("__", "_");

                var selectionStart = addressBox.SelectionStart;

                addressBox.Text = addressBox.Text.Insert(selectionStart, foreignKey);

                addressBox.SelectionStart = selectionStart + foreignKey.Length;
            }
        }

        #endregion
    }
}
