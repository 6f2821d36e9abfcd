using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// An order for the screen: its lines and its tax summary, which follows changes of the lines.
    /// </summary>
    public class OrderViewModel : ViewModelBase
    {
        public OrderViewModel(Order order)
        {
            Model = order;
            Model.CollectionChanged += OnItemsChanged;

            foreach (var item in Model)
            {
                item.PropertyChanged += OnItemChanged;
            }
        }

        public Order Model { get; }

        public ObservableCollection<OrderItem> Items => Model;

        public TaxSummary Summary => TaxHandlerResolver.GetInstance().GetSummary(Model, Model);

        /// <summary>
        /// Tells bindings that the summary changed, as after a change of a line's quantity or price.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(Summary));
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (OrderItem item in e.OldItems ?? new OrderItem[0])
            {
                item.PropertyChanged -= OnItemChanged;
            }

            foreach (OrderItem item in e.NewItems ?? new OrderItem[0])
            {
                item.PropertyChanged += OnItemChanged;
            }

            Refresh();
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        protected override void OnDisposing()
        {
            Model.CollectionChanged -= OnItemsChanged;

            foreach (var item in Model)
            {
                item.PropertyChanged -= OnItemChanged;
            }
        }
    }
}
