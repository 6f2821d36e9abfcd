/*
 * A visual plugin for users that can also be closed.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Users
{
    public interface IUsersPlugin : IVisualPlugin
    {
        void Close();
    }
}
