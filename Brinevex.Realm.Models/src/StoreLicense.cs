namespace Brinevex.Realm.Models
{
    /// <summary>
    /// The licence server's answer for a store: its licence, or null when it has none yet.
    /// </summary>
    public class StoreLicense
    {
        public License License { get; set; }
    }
}
