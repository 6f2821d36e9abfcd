namespace Brinevex.Modularity
{
    /// <summary>
    /// Defines an visual plugin.
    /// </summary>
    public interface IVisualPlugin : IPlugin, IPluggable
    {
        /// <summary>
        /// Gets plugin display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets plugin display index.
        /// </summary>
        int DisplayIndex { get; }
    }
}
