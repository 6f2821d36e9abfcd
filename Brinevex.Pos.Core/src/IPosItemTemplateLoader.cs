/*
 * Pluggable loader that returns a data template for a PosItem as a string.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Windows;

namespace Brinevex.Pos.Core
{
    public interface IPosItemTemplateLoader : IPluggable
    {
        string GetDataTemplate(PosItem item);
    }
}
