/*
 * Registers the notes module with the module framework under its name and points localized
 * resources at its language folder; initialization does nothing here.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Notes.Views;

namespace Brinevex.Pos.Notes
{
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Notes\Lang")]
    [Module(Name = "Brinevex.Pos.Notes")]
    public class NotesModule : LocalizedModule
    {
        /// <summary>
        /// Left empty, so loading the module sets nothing up itself; the plugin and view act
        /// through their own attributes and events.
        /// </summary>
        public override void Initialize()
        {
        }
    }
}
