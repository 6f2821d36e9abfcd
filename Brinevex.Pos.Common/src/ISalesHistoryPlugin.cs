using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Windows.Media;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Plugin that adds menu action to sales history list.
    /// </summary>
    public interface ISalesHistoryPlugin : IVisualPlugin
    {
        /// <summary>
        /// Gets menu item geometry.
        /// </summary>
        Geometry Icon { get; }

        /// <summary>
        /// Specifies whether this plugin is enabled. This only prevents user from initiating a specific task and does not prevent the plugin from being loaded.
        /// The actual check should be performed in <see cref="IVisualPlugin.LoadAsync"/> or <see cref="IVisualPlugin.Activate"/> methods.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets or sets document (usually, the new (return) document).
        /// A document object is assigned to this property prior the plugin is loaded.
        /// </summary>
        Document Document { get; set; }
    }
}
