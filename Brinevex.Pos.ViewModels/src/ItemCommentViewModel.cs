using Brinevex.Common.Helpers;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of editing the comment of the workflow's "Item"; the comment is written to the
    /// item on saving.
    /// </summary>
    public class ItemCommentViewModel : WorkflowViewModel
    {
        private string _comment;

        public ItemCommentViewModel()
        {
            Item = Executor.Current?.GetVariable<OrderItem>("Item");
            _comment = Item?.Comment;
        }

        public OrderItem Item { get; }

        public string Comment
        {
            get => _comment;
            set
            {
                _comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        public void Save()
        {
            Item.Comment = StringHelper.TrimToNull(Comment);
            Item.HasChanges = true;
            OnContinue();
        }
    }
}
