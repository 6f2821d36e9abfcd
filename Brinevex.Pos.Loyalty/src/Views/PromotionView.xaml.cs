/*
 * Code-behind of the promotion editor. It passes Promotion to and from the markup's view model and
 * turns each user action into a view model call: saving, choosing a group in the tree,
 * double-clicking a product, and checking or unchecking a weekday. The editor keeps no state of
 * its own.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Loyalty.Views
{
    /// <summary>
    /// The promotion editor that PromotionsViewModel opens in the management dialog.
    /// </summary>
    [MapType(typeof(IPromotionView))]
    public partial class PromotionView : UserControl, IPromotionView
    {
        public PromotionView()
        {
            InitializeComponent();
        }

        public Promotion Promotion
        {
            get => viewModel.Promotion;
            set => viewModel.Promotion = value;
        }

        private void OnSave(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel.Save();
        }

        private void OnSelectedGroupChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // A node that is not a product group view model sets SelectedGroup to null instead of
            // throwing.
            viewModel.SelectedGroup = e.NewValue as Brinevex.Pos.Management.Products.ViewModels.ProductGroupViewModel;
        }

        private void OnProductDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is Product product)
            {
                viewModel.AddItem.Execute(product);
            }
        }

        private void OnDayChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each day checkbox must carry its PromotionDayOfWeek in Tag for this cast and the one
            // in OnDayUnchecked.
            viewModel.AddDayOfWeek((PromotionDayOfWeek)((CheckBox)sender).Tag);
        }

        private void OnDayUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel.RemoveDayOfWeek((PromotionDayOfWeek)((CheckBox)sender).Tag);
        }
    }
}
