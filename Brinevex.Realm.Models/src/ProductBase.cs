using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// What a licensed product and a product of the store have in common.
    /// </summary>
    public abstract class ProductBase
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public LicenseType LicenseType { get; set; }
    }
}
