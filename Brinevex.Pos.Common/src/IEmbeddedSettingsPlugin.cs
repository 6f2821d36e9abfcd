using Brinevex.Modularity;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// A settings page shown as a tab inside another settings plugin, which saves and closes it
    /// along with its own.
    /// </summary>
    public interface IEmbeddedSettingsPlugin : IVisualPlugin
    {
        bool Save();

        void Close();
    }
}
