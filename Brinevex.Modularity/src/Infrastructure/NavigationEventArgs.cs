/*
 * Carries a view object and the title it is navigated under.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    public class NavigationEventArgs : EventArgs
    {
        public string Title { get; set; }

        public object View { get; set; }        
    }
}
