/*
 * Code-behind for an onboarding page that only loads its XAML-defined content and adds no logic of
 * its own.
 */
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for ChooseLayout.xaml
    /// </summary>
    public partial class ChooseLayout : Page
    {
        #region Constructors

        public ChooseLayout()
        {
            InitializeComponent();
        }

        #endregion
    }
}
