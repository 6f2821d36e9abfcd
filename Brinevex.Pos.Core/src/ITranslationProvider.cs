using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Adds or overrides translations; initialized once the modules are loaded.
    /// </summary>
    public interface ITranslationProvider : IPluggable
    {
    }
}
