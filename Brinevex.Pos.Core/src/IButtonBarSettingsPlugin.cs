/*
 * Plugin contract with a visibility flag, a display name, a change callback and a save step.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IButtonBarSettingsPlugin : IPlugin
    {
        bool IsVisible { get; set; }
        string DisplayName { get; }

        void OnChange(bool value);

        void Save();
    }
}
