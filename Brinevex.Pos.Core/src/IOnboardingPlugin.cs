/*
 * Visual plugin whose Save takes a notifications flag, with CanSave and CanSkip flags.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IOnboardingPlugin : IVisualPlugin
    {
        void Save(bool showNotifications);

        bool CanSave { get; }
        bool CanSkip { get; }
    }
}
