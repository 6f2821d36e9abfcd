/*
 * View manager that does no view work itself: every call raises the matching event synchronously,
 * and nothing happens when no listener is attached. The overloads for navigation, activation and
 * resource loading each funnel into a single event, so listeners see one shape of arguments per
 * event.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    public class ViewManager : IViewManager
    {
        public event EventHandler<NavigatingEventArgs> Navigating;

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigatingEventArgs> Activated;

        public event EventHandler<ResourceEventArgs> ResourceLoaded;

        private void NavigateInternal(NavigationEventArgs e)
        {
            if (Navigated != null)
            {
                Navigated(this, e);
            }
        }

        public bool IsViewRegistered(string title)
        {
            // Registration is probed by raising the same Navigating event that RequestNavigate
            // raises, so listeners see it as a navigation request; the title counts as registered
            // only if a listener sets Handled, and with no listeners the answer is false.
            var eventArgs = new NavigatingEventArgs(title);

            RequestNavigate(eventArgs);

            return eventArgs.Handled;
        }

        public void Activate(Type viewType)
        {
            Activate(new NavigatingEventArgs()
            {
                Type = viewType
            });
        }

        public void Activate(NavigatingEventArgs e)
        {
            if (Activated != null)
            {
                Activated(this, e);
            }
        }

        public void RequestNavigate(NavigatingEventArgs e)
        {
            if (Navigating != null)
            {
                Navigating(this, e);
            }
        }

        public void Navigate(string title, object view)
        {
            Navigate(new NavigationEventArgs()
            {
                Title = title,
                View = view
            });
        }

        public void Navigate(NavigationEventArgs e)
        {
            NavigateInternal(e);
        }


        public void LoadResource(Uri uri)
        {
            // Listeners receive a null Theme for loads made through this overload.
            LoadResource(uri, null);
        }

        public void LoadResource(Uri uri, string theme)
        {
            if (ResourceLoaded != null)
            {
                ResourceLoaded(this, new ResourceEventArgs()
                {
                    Uri = uri,
                    Theme = theme
                });
            }
        }
    }
}
