namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Total of an open order, or of all open orders of a user.
    /// </summary>
    public class OrderTotal
    {
        public OrderTotal()
        {
        }

        public OrderTotal(User user, decimal total)
        {
            User = user;
            Total = total;
        }

        public string OrderNumber { get; set; }

        public decimal Total { get; set; }

        public User User { get; set; }

        public Customer Customer { get; set; }
    }
}
