using Brinevex.Modularity;

namespace Brinevex.Pos.Management.Core
{
    /// <summary>
    /// A tab of the management screen: a visual plugin with an icon, closed when the screen
    /// closes. A view that carries an AccessKey is shown only to users holding that key.
    /// </summary>
    public interface IManagementPlugin : IVisualPlugin
    {
        object Icon { get; }

        void Close();
    }
}
