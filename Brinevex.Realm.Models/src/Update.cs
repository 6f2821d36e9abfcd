namespace Brinevex.Realm.Models
{
    /// <summary>
    /// A program version offered for download, with the MD5 hash its file must have.
    /// </summary>
    public class Update
    {
        public string Version { get; set; }

        public string Url { get; set; }

        public string MD5Hash { get; set; }
    }
}
