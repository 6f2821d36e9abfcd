/*
 * A tree view control turns the user's tree selection into a ProductGroup. It publishes that group
 * through a dependency property, so a parent view can bind to it directly.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Partials
{
    /// <summary>
    /// Interaction logic for ProductGroupsTreeView.xaml
    /// </summary>
    public partial class ProductGroupsTreeView : UserControl
    {
        /// <summary>
        /// Because BindsTwoWayByDefault is set, a binding on SelectedGroup pushes the selection
        /// back to its source without declaring Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register(nameof(SelectedGroup), typeof(ProductGroup), typeof(ProductGroupsTreeView),
                new FrameworkPropertyMetadata()
                {
                    BindsTwoWayByDefault = true
                });

        public ProductGroupsTreeView()
        {
            InitializeComponent();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // If the new item is not a ProductGroupViewModel, or its Item is not a ProductGroup,
            // the property is set to null instead of keeping the old group.
            SelectedGroup = (e.NewValue as ProductGroupViewModel)?.Item as ProductGroup;
        }

        public ProductGroup SelectedGroup
        {
            get { return (ProductGroup)GetValue(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }
    }
}
