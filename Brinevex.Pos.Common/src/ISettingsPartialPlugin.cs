using Brinevex.Modularity;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Represents settings plugin part that does not need a user interface.
    /// </summary>
    public interface ISettingsPartialPlugin : IPlugin
    {
        /// <summary>
        /// Saved user interface properties.
        /// </summary>
        bool Save();

        /// <summary>
        /// Active cleanup.
        /// </summary>
        void Close();
    }
}
