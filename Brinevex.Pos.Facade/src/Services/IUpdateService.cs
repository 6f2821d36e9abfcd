/*
 * Declares downloading an update and a settable flag for a download in progress.
 */
using Brinevex.Realm.Models;

namespace Brinevex.Pos.Facade.Services
{
    public interface IUpdateService
    {
        void Download(Update update);

        bool IsDownloadInProgress { get; set; }
    }
}
