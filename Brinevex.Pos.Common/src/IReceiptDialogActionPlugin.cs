using Brinevex.Modularity;
using System.Windows.Media; 

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Plugin that adds menu action to receipt dialog.
    /// </summary>
    public interface IReceiptDialogActionPlugin : IVisualPlugin
    {
        /// <summary>
        /// Gets menu item geometry.
        /// </summary>
        Geometry Icon { get; }

        /// <summary>
        /// Specifies whether this add-in is enabled. This only prevents user from initiating a specific task and does not prevent the plugin from being loaded.
        /// The actual check should be performed in <see cref="IVisualPlugin.LoadAsync"/> or <see cref="IVisualPlugin.Activate"/> methods.
        /// </summary>
        bool IsEnabled { get; }
    }
}
