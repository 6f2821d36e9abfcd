/*
 * Code-behind of the promotions management tab; the markup's view model does the work. The tab
 * only adds a promotion when New is pressed and disposes the view model when the management screen
 * closes it. It has no icon and takes display index 60.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Core;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Loyalty.Views
{
    /// <summary>
    /// The promotions tab of the management screen, behind the key that
    /// PromotionsAccessKeyProvider gives.
    /// </summary>
    [AccessKey("Management.Promotions")]
    public partial class Promotions : UserControl, IManagementPlugin
    {
        public Promotions()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("Loyalty.Promotions");

        public int DisplayIndex => 60;

        public object Icon => null;

        public void Initialize()
        {
        }

        public void Close()
        {
            viewModel.Dispose();
        }

        private void OnNew(object sender, RoutedEventArgs e)
        {
            viewModel.AddPromotion();
        }
    }
}
