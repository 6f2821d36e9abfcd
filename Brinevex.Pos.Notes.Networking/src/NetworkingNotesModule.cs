using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Notes.Networking.Services;

namespace Brinevex.Pos.Notes.Networking
{
    /// <summary>
    /// Loaded only alongside the Brinevex.Networking module, so the registered service writes notes
    /// to the shared database.
    /// </summary>
    [Module(Name = "Brinevex.Pos.Notes.Networking")]
    [ModuleDependency("Brinevex.Networking")]
    public class NetworkingNotesModule : IModule
    {
        public void Initialize()
        {
            BrinevexContainer.Register<IDocumentNotesService>(new DocumentNotesService());
        }
    }
}
