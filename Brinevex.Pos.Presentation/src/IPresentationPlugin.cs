/*
 * Extends the POS plugin contract so each presentation plugin also exposes a read-only WPF
 * Geometry to use as its icon.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity;
using Brinevex.Workflow;
using System.Windows.Media;

namespace Brinevex.Pos.Presentation
{
    public interface IPresentationPlugin : IPosPlugin
    {
        Geometry Icon
        {
            get;
        }
    }
}
