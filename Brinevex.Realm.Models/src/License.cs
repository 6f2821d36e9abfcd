namespace Brinevex.Realm.Models
{
    /// <summary>
    /// Licence data with the licence server's signature over its XML.
    /// </summary>
    public class License
    {
        public LicenseData Data { get; set; }

        public string Signature { get; set; }
    }
}
