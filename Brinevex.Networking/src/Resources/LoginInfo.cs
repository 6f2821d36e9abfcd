/*
 * Fixed SQL Server login that SqlServerBrowserHelper uses to connect to master.
 */
namespace Brinevex.Networking.Resources
{
    internal static class LoginInfo
    {
        public static readonly string Name = @"storelinkuser";

        public static readonly string Password = @"<SQL_LOGIN_PASSWORD>";
    }
}
