using Brinevex.Modularity;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Plugin that provides application title, if title dialog is available.
    /// </summary>
    public interface IAppTitleProvider : IPlugin
    {
        /// <summary>
        /// Read only; an implementation supplies the text.
        /// </summary>
        string Title { get; }
    }
}
