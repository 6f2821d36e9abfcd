/*
 * Request data naming a view by title or type; listeners set Handled to claim the request.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs()
        {

        }

        public NavigatingEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public Boolean Handled { get; set; }

        public Type Type { get; set; }
    }
}
