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
    }
}
