/*
 * Touch page for an order item's comment. Save and Cancel hand the decision to the
 * ItemCommentViewModel found in the DataContext, which either stores the comment or abandons
 * editing.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for ItemComment.xaml
    /// </summary>
    public partial class ItemComment : BrinevexPage
    {
        private ItemCommentViewModel ViewModel => DataContext as ItemCommentViewModel;

        public ItemComment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model does the storing; this handler only forwards the click.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            ViewModel.Save();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.OnAbort();
        }
    }
}
