/*
 * Onboarding page that takes all of its behaviour from RegistrationPageBase and only loads its own
 * XAML.
 */
using Brinevex.Pos.Presentation.Views.Registration;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for Registration.xaml
    /// </summary>
    public partial class Registration : RegistrationPageBase
    {
        public Registration()
        {
            InitializeComponent();
        }
    }
}
