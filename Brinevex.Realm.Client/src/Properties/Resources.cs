namespace Brinevex.Realm.Client.Properties
{
    /// <summary>
    /// The licence server's public key is not part of this source tree: it stays empty, so no
    /// licence signature verifies here and every check answers "not licensed".
    /// </summary>
    internal static class Resources
    {
        internal static string PublicKey => string.Empty;
    }
}
