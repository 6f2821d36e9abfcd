using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Management.ViewModels
{
    /// <summary>
    /// The view model of a management tab. It lives as long as its tab, so the management
    /// screen's dialog does not dispose it when a dialog bound to it closes.
    /// </summary>
    public abstract class ManagementViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Shows the view in the management screen's dialog under the title.
        /// </summary>
        protected void OpenView(string title, object view)
        {
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload { Title = title, Content = view });
        }

        protected void ToggleKeyboard(bool isVisible, bool canClose = true, bool isUpperCase = false)
        {
            EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(isVisible, canClose) { IsUpperCase = isUpperCase });
        }
    }
}
