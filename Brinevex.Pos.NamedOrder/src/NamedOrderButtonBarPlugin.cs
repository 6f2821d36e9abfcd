/*
 * A button-bar plugin whose label is the current order's number and which opens the order-name
 * page when activated. After the page reports a name, the plugin applies it with
 * OrderFacade.ChangeOrderName and then runs the current workflow task. The plugin and the page
 * share state only through the workflow's "Order" and "OrderNumber" variables. The constructor may
 * subscribe to add-item events so that the label is refreshed. Two configuration flags decide
 * whether the button is shown.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.NamedOrder.Views;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Brinevex.Pos.NamedOrder
{
    [Plugin]
    [Region("ButtonBar")]
    public class NamedOrderButtonBarPlugin : INotifyPropertyChanged, IPresentationPlugin
    {
        /// <summary>
        /// The shape is parsed only once and shared by every instance through Icon.
        /// </summary>
        private static readonly Geometry _icon = Geometry.Parse("M 19,40.016846 19,27.033692 14.15998,24.581068 C 5.7586078,20.323771 0,11.904157 0,3.877876 0,0.14067942 0.12233449,0 3.3721918,0 c 3.1223097,0 3.4171157,0.27787791 3.978446,3.75 0.7987436,4.9406481 4.6773652,10.486154 9.3570542,13.378361 3.129489,1.93413 5.615657,2.427091 14.54898,2.88479 l 10.774498,0.552031 10.965958,10.931955 10.965958,10.931955 -2.68853,2.806221 -2.68853,2.806221 L 50.793013,40.294227 43,32.54692 43,42.77346 43,53 31,53 19,53 19,40.016846 Z M 25.454545,13.545455 C 22.657741,10.748651 22.252007,6.5129216 24.476671,3.3367695 27.696958,-1.2608343 35.803616,-0.30254008 37.971852,4.9320452 41.365018,13.123873 31.690319,19.781228 25.454545,13.545455 Z");

        /// <summary>
        /// A frozen WPF Freezable cannot be modified afterwards, so one instance can be shared
        /// safely across all plugin instances and threads.
        /// </summary>
        static NamedOrderButtonBarPlugin()
        {
            //Freeze the icon to increase performance.
            _icon.Freeze();
        }

        public NamedOrderButtonBarPlugin()
        {
            // The subscription happens only if the workflow holds no order number when the plugin
            // is built. If a number is already set at that point, adding items does not refresh
            // the label.
            if (string.IsNullOrEmpty(WorkflowExecutor.Current.GetVariable<string>("OrderNumber")))
            {
                EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Subscribe(OnAddingItem);
            } 
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The label comes from the workflow's Order, which can appear or change once an item is
        /// added, so bindings are told to read Name again.
        /// </summary>
        private void OnAddingItem(AddOrderItemEventPayload obj)
        {
            OnPropertyChanged(nameof(Name));
        }
        #endregion

        private WorkflowExecutor WorkflowExecutor => BrinevexContainer.Resolve<WorkflowExecutor>();

        private void OnOrderNameChanged(object sender, OrderNameEventArgs e)
        {
            ((OrderNameView)sender).OrderNameChanged -= OnOrderNameChanged;

            var order = WorkflowExecutor.Current.GetVariable<Order>("Order");

            // On Cancel the page sends the order's existing number, so the order is renamed to the
            // same value.
            Singleton<OrderFacade>.Instance.ChangeOrderName(order, e.OrderName);

            // This runs only after the name is stored, so the task sees the renamed order.
            WorkflowExecutor.ExecuteCurrentTask(true);
        }

        #region IPlugin implementation
        public int DisplayIndex => 0;

        public Geometry Icon => _icon;

        /// <summary>
        /// The label shows "---" when there is no Order variable or the order's number is null.
        /// </summary>
        public string Name => WorkflowExecutor.Current.GetVariable<Order>("Order")?.OrderNumber ?? "---";

        public string SecurityKey => null;

        /// <summary>
        /// The button shows only when both flags are true.
        /// </summary>
        public bool IsVisible => Configuration<Config>.Instance.IsEnabled && Configuration<Config>.Instance.ShowOrderNameButton;
        #endregion

        #region IPresentationPlugin implementation
        public void Initialize()
        {
            var view = new OrderNameView();
            view.OrderNameChanged += OnOrderNameChanged;

            // The plugin does not display the page itself. It publishes a view request, and
            // whichever host handles that event shows the page.
            EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(view));
        }
        #endregion
    }
}
