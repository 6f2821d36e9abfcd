using Brinevex.Pos.Presentation.DTO;
using Brinevex.Pos.Presentation.Navigation;
using Brinevex.Pos.Presentation.Services;
using Brinevex.Pos.Presentation.Services.Loggers;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.ViewModels.Args;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Registration
{
    /// <summary>
    /// Interaction logic for CreateStoreView.xaml
    /// </summary>
    public partial class CreateStoreView : Page
    {
        /// <summary>
        /// Code-behind only builds the XAML-defined page, and it holds no registration logic of its
        /// own.
        /// </summary>
        public CreateStoreView()
        {
            InitializeComponent();
        }
    }
}
