/*
 * Gives settings pages fixed ISettingsPlugin answers: display index 0, no restart, no data
 * connection change, saving allowed after one, and empty Initialize and Close.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// A settings page that edits the application settings in place; saving writes them.
    /// </summary>
    public abstract class ApplicationSettingsPage : UserControl, ISettingsPlugin
    {
        public abstract string DisplayName { get; }

        public int DisplayIndex => 0;

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
        }

        public bool Save()
        {
            ApplicationData.Instance.Save();
            // Returns true even when nothing changed, so a failure inside
            // ApplicationData.Instance.Save surfaces only as an exception.
            return true;
        }

        public void Close()
        {
        }
    }
}
