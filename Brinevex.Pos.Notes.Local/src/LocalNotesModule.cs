/*
 * Module setup for local document notes, with a declared dependency on the local storage module.
 * Initialize registers a single DocumentNotesService instance in the container under
 * IDocumentNotesService.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Notes.Local.Services;

namespace Brinevex.Pos.Notes.Local
{
    [Module(Name = "Brinevex.Pos.Notes.Local")]
    [ModuleDependency("Brinevex.Storage.Local")]
    public class LocalNotesModule : IModule
    {
        #region IModule implementation

        public void Initialize()
        {
            // Register document notes service
            BrinevexContainer.Register<IDocumentNotesService>(new DocumentNotesService());
        }

        #endregion
    }
}
