namespace Brinevex.Realm.Models
{
    /// <summary>
    /// Answer of the licence server to a request; Message tells why it failed.
    /// </summary>
    public class ResponseMessage
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
