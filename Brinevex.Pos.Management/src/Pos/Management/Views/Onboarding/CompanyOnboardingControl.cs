/*
 * Onboarding step for the company, shown first in display order, which can be saved or skipped. It
 * forwards saving to the view model declared in its markup.
 */
using Brinevex.Pos.Core;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Views.Onboarding
{
    public partial class CompanyOnboardingControl : UserControl, IOnboardingPlugin
    {
        public bool CanSave { get; } = true;
        public bool CanSkip { get; } = true;

        public CompanyOnboardingControl()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing limits focus and select-all to the first load, even if the control is
            // loaded again.
            this.Loaded -= OnLoaded;

            this.tbxName.Focus();
            this.tbxName.SelectAll();
        }

        public int DisplayIndex => 0;

        public string DisplayName => "Company";

        public void Initialize()
        {

        }

        public void Save(bool showNotifications)
        {
            // When validation fails, the view model shows an error and nothing is saved.
            this.viewModel.Save(showNotifications);
        }
    }
}
