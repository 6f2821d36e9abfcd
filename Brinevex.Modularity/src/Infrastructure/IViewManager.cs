/*
 * Contract for navigating to views by title, activating views by type and loading resources with
 * an optional theme, where each request is announced through an event whose listeners act on it.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    public interface IViewManager
    {
        event EventHandler<NavigatingEventArgs> Navigating;

        event EventHandler<NavigationEventArgs> Navigated;

        event EventHandler<NavigatingEventArgs> Activated;

        event EventHandler<ResourceEventArgs> ResourceLoaded;

        bool IsViewRegistered(string title);

        void RequestNavigate(NavigatingEventArgs e);

        void Navigate(string title, object view);

        void Navigate(NavigationEventArgs e);

        void Activate(Type viewType);

        void Activate(NavigatingEventArgs e);

        void LoadResource(Uri uri);

        void LoadResource(Uri uri, string theme);
    }
}
