/*
 * Onboarding step for entering a VAT rate, exposed to the onboarding host through
 * IOnboardingPlugin. On load it focuses the name box. Saving is passed to the TaxViewModel set as
 * its DataContext, and Initialize does nothing.
 */
using Brinevex.Pos.Core;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingVatRate.xaml
    /// </summary>
    public partial class OnboardingVATRate : UserControl, IOnboardingPlugin
    {
        public bool CanSave { get; }

        public bool CanSkip { get; }

        public int DisplayIndex => 1;

        public string DisplayName => "VAT Rate";

        public OnboardingVATRate()
        {
            InitializeComponent();

            // The handler stays attached, so focus and selection repeat every time the control is
            // loaded again.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting all after focusing means typing replaces any existing name instead of
            // appending to it.
            tbxName.Focus();
            tbxName.SelectAll();
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// The DataContext must be a TaxViewModel; any other object makes the cast throw.
        /// </summary>
        public void Save(bool showNotifications)
        {
            ((ViewModels.TaxViewModel)DataContext).Save(showNotifications);
        }
    }
}
