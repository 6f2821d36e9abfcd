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
            // The choice shown and kept is the application settings' UseTaxInclusiveSalesPrice.
            this.InitializeComponent();
        }

        #endregion
    } 
} 
