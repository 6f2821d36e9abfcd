using Brinevex.Modularity;

namespace Brinevex.Pos.ExpirationDate
{
    /// <summary>
    /// The module the expiration-date data modules depend on; the data module registers the
    /// service.
    /// </summary>
    [Module(Name = "Brinevex.Pos.ExpirationDate")]
    public class ExpirationDateModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
