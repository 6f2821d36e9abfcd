using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Presentation.Views;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.FiscalPrinter.Views
{
    /// <summary>
    /// Interaction logic for ResolveFiscalPrinterErrors.xaml
    /// </summary>
    public partial class ResolveFiscalPrinterErrors : BrinevexPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveFiscalPrinterErrors"/> class.
        /// </summary>
        public ResolveFiscalPrinterErrors()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [resolve clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnResolveClicked(object sender, RoutedEventArgs e)
        {
            // Only presenter items that implement IErrorResolverPlugin are resolved; every item
            // must be an IPlugin, or Cast throws. ToList snapshots the matches first, so a
            // resolver that changes Items does not break the loop. Resolvers run in presenter
            // order, and one that throws stops the rest.
            pluginPresenterResolveIssues.Items.Cast<Modularity.IPlugin>().Where(x => x is IErrorResolverPlugin).Cast<IErrorResolverPlugin>().ToList().ForEach(plugin => { plugin.Resolve(); });
        }

        // Next starts the program without the fiscal printer's items; Cancel ends the start.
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
