/*
 * Plugin contract over an editable T, with validation and a save that reports success.
 */
using Brinevex.Modularity;

using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IViewPlugin<T> : IPlugin
    {
        T Instance { get; set; }

        ValidationResult Validate();

        bool Save();
    }
}
