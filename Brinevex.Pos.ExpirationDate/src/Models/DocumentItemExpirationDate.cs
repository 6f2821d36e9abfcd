using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.ExpirationDate.Models
{
    /// <summary>
    /// The expiration date of a document item; no date clears it.
    /// </summary>
    public class DocumentItemExpirationDate
    {
        public DocumentItem DocumentItem { get; set; }

        public DateTime? ExpirationDate { get; set; }
    }
}
