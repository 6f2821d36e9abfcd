/*
 * Final onboarding page: when constructed it asks for the on-screen keyboard to be hidden, and on
 * its first Loaded it marks onboarding as complete in the current workflow.
 */
using System.Windows;
using System.Windows.Controls;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingComplete.xaml
    /// </summary>
    public partial class OnboardingComplete : Page
    {
        public OnboardingComplete()
        {
            InitializeComponent();

            // Publishes visibility false through the shared aggregator, so any keyboard subscriber
            // hides the keyboard.
            EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means the variable is set only once, because WPF raises Loaded again
            // whenever the page is re-added to the visual tree.
            Loaded -= OnLoaded;

            // Set complete variable for onboarding.
            BrinevexContainer.Resolve<WorkflowExecutor>().Current.SetVariable("Onboarding.Complete", true);
        }
    }
}
