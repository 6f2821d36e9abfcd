using Brinevex.Modularity;  

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Represents a user interface plugin that allows saving it's settings.
    /// </summary>
    public interface ISettingsPlugin : IVisualPlugin
    { 
        /// <summary>
        /// Called when saving properties of a settings.
        /// </summary>
        bool Save();

        /// <summary>
        /// Called when disposing settings plugin.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets whether settings have changed and require application restart.
        /// </summary>
        bool IsRestartRequired { get; }

        /// <summary>
        /// Gets whether data connection was changed. Data connection change requires application restart.
        /// </summary>
        bool IsDataConnectionChanged { get; }

        /// <summary>
        /// Gets whether save button should be enabled after data connection is changed.
        /// </summary>
        bool AllowSaveAfterDataConnectionChange { get; }
    }
}
