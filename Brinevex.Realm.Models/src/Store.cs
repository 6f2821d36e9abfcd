using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// A store registered to an account; its licence is kept per store.
    /// </summary>
    public class Store
    {
        public Guid? Id { get; set; }
    }
}
