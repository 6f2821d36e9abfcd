namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ChoosePriceDisplay.xaml
    /// </summary>
    public partial class ChoosePriceDisplay : Page
    {
        #region Constructors

        public ChoosePriceDisplay()
        {
            // The XAML checks rbTax, so "Prices include tax" is preselected until the user changes
            // it.
            this.InitializeComponent();
        }

        #endregion
    } 
} 
