using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for Setup.xaml
    /// </summary>
    public partial class Setup : Page
    {
        public Setup()
        {
            // Loads the XAML; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
