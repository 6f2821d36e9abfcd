/*
 * Visual plugin contract that adds one string property, RestrictVisibilityToSelectionKey.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Print
{
    public interface IPrinterSettingsPlugin : IVisualPlugin
    {
        string RestrictVisibilityToSelectionKey { get; }
    }
}
