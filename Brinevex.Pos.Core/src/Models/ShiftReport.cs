using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A user's payments over a shift.
    /// </summary>
    public class ShiftReport
    {
        public User User { get; set; }

        public List<Payment> Payments { get; set; } = new List<Payment>();

        public decimal Total => Payments?.Sum(x => x.Amount) ?? decimal.Zero;
    }
}
