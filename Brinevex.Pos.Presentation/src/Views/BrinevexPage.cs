using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views
{
    /// <summary>
    /// Base of the program's pages: load and unload hooks, property change notification, and
    /// closing back to the view of the current workflow task.
    /// </summary>
    public class BrinevexPage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BrinevexPage()
        {
            Loaded += (s, e) => OnPageLoaded();
            Unloaded += (s, e) => OnPageUnloaded();
        }

        /// <summary>
        /// True on the sign-in page, where the keyboard's shift state is kept as the numeric login
        /// keyboard preference.
        /// </summary>
        public bool IsAuthenticationPage { get; set; }

        /// <summary>
        /// Whether the on-screen keyboard opens in its numeric layout; null leaves it to the text box.
        /// </summary>
        public bool? ShowNumericKeyboard { get; set; }

        protected virtual void OnPageLoaded()
        {
        }

        protected virtual void OnPageUnloaded()
        {
        }

        /// <summary>
        /// Called when the page is requested again while it is shown.
        /// </summary>
        public virtual void Activate()
        {
        }

        public virtual void OnClose(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Leaves the page by running the current workflow task again, which shows its view;
        /// reload tells the task that it runs again.
        /// </summary>
        public void Close(bool reload)
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().ExecuteCurrentTask(reload);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
