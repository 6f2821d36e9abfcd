/*
 * Supplies a fixed application title, the constant "Lite", through the title-provider interface;
 * Initialize does nothing.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Common;

namespace Brinevex.Storage.Local
{
    public class AppTitleProvider : IAppTitleProvider
    {
        private const string LITE = "Lite";

        public void Initialize()
        {

        }

        public string Title
        {
            get
            {
                return LITE;
            }
        }
    }
}
