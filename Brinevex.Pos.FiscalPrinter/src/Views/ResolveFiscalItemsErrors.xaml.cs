using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.FiscalPrinter.Views
{
    /// <summary>
    /// Interaction logic for ResolveFiscalItemsErrors.
    /// </summary>
    public partial class ResolveFiscalItemsErrors : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveFiscalItemsErrors"/> class.
        /// </summary>
        public ResolveFiscalItemsErrors()
        {
            // Loads the page markup, which creates failedItemsList before any code in this class
            // can reach it.
            InitializeComponent();
        }

        // Next starts the program without the failed items; Cancel ends the start.
        private void OnContinue(object sender, RoutedEventArgs e)
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition("Cancel");
        }
    }
}
