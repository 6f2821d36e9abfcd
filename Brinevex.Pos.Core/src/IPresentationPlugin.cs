/*
 * Extends IPosPlugin with a Geometry icon and a read-only visibility flag.
 */
using Brinevex.Modularity;
using System.Windows.Media;

namespace Brinevex.Pos.Core
{
    public interface IPresentationPlugin : IPosPlugin
    {
        Geometry Icon { get; }

        bool IsVisible { get; }
    }
}
