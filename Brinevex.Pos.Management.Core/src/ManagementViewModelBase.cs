using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Management.ViewModels
{
    /// <summary>
    /// The view model of a management tab. It lives as long as its tab, so the management
    /// screen's dialog does not dispose it when a dialog bound to it closes.
    /// </summary>
    public abstract class ManagementViewModelBase : ViewModelBase
    {
    }
}
