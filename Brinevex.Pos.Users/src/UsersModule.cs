using Brinevex.Modularity;

namespace Brinevex.Pos.Users
{
    /// <summary>
    /// The users screen of the management screen: users, and the access level of each security
    /// key.
    /// </summary>
    [Module(Name = "Brinevex.Pos.Users")]
    [ModuleDependency("Brinevex.Pos.Management")]
    public class UsersModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
