using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// A product as the licence grants it: until when, and how many days of grace follow.
    /// </summary>
    public class LicensedProduct : ProductBase
    {
        public DateTime? ValidUntil { get; set; }

        public int GracePeriod { get; set; }
    }
}
