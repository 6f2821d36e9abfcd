using System;

namespace Brinevex.Pos.NamedOrder.Views
{
    /// <summary>
    /// The name that OrderNameView hands on when Continue or Cancel is pressed.
    /// </summary>
    public class OrderNameEventArgs : EventArgs
    {
        public OrderNameEventArgs(string orderName)
        {
            OrderName = orderName;
        }

        public string OrderName { get; }
    }
}
