using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// The signed-in user's account on the licence server.
    /// </summary>
    public class Account
    {
        public Guid? Id { get; set; }
    }
}
