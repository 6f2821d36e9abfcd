/*
 * Visual plugin with a WPF Geometry icon; its Export call returns an ExportProductsResult.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Windows.Media;

namespace Brinevex.Pos.Core
{
    public interface IExportPlugin : IVisualPlugin
    {
        Geometry Icon { get; }

        ExportProductsResult Export();
    }
}
