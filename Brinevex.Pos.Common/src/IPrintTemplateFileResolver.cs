using Brinevex.Modularity;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Plugin used to resolve alternate print template file name based on original template file name.
    /// </summary>
    public interface IPrintTemplateFileResolver : IPlugin
    {
        /// <summary>
        /// Call this first; Resolve is meant for names this reports as resolvable.
        /// </summary>
        bool CanResolve(string templateName);
        string Resolve(string templateName);
    }
}
