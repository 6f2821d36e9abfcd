using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for Registration.xaml
    /// </summary>
    public partial class Registration : Page
    {
        public Registration()
        {
            // Loads the XAML; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
