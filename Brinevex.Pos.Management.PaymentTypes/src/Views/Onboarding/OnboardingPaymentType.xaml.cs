/*
 * Provides the payment-type step of onboarding as a user control. It reports a fixed position and
 * title, and hands saving to its view model, while Initialize does nothing.
 */
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.PaymentTypes.Views.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingPaymentType.xaml
    /// </summary>
    public partial class OnboardingPaymentType : UserControl, IOnboardingPlugin
    {
        public OnboardingPaymentType()
        {
            InitializeComponent();
        }

        public bool CanSave { get; }

        public bool CanSkip { get; }

        public int DisplayIndex
        {
            get
            {
                return 20;
            }
        }

        public string DisplayName
        {
            get

            {
                return "Payment type";
            }
        }

        public void Initialize()
        {
        }

        public void Save(bool showNotifications)
        {
            // The control only passes the flag through; the view model decides whether
            // notifications are shown.
            viewModel.Save(showNotifications);
        }
    }
}
