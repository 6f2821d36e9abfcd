using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for OpenOrders.xaml
    /// </summary>
    public partial class OpenOrders : BrinevexPage
    {
        /// <summary>
        /// Transition name the workflow task must define for this step to reload.
        /// </summary>
        private const string RELOAD_TRANSITION_NAME = "RELOAD";
        public OpenOrders()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Closing does not leave the step; it chooses the reload transition on the current task.
        /// </summary>
        public override void OnClose(object sender, RoutedEventArgs e)
        {
            BrinevexContainer.Resolve<Brinevex.Pos.Common.WorkflowExecutor>().CurrentTask.ChooseTransition(RELOAD_TRANSITION_NAME);
        }
    }
}
