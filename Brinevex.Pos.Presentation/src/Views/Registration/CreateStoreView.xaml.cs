/*
 * WPF page code-behind whose constructor only builds the page's XAML-defined content through
 * InitializeComponent.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Registration
{
    /// <summary>
    /// Interaction logic for CreateStoreView.xaml
    /// </summary>
    public partial class CreateStoreView : Page
    {
        public CreateStoreView()
        {
            InitializeComponent();
        }
    }
}
