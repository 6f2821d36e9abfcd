using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A reason that can be given when an order item is voided; lists are sorted by Rank.
    /// </summary>
    public class VoidReason
    {
        public object Id { get; set; }

        public string Name { get; set; }

        public int Rank { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
