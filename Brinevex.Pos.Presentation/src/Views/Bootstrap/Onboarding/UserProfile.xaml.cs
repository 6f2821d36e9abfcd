using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for UserProfile.xaml
    /// </summary>
    public partial class UserProfile : Page
    {
        public UserProfile()
        {
            // Loads the XAML; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
