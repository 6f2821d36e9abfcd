/*
 * Defines a view-request event whose payload either names the view by a URI string or carries the
 * content object directly, with a refresh flag.
 */
using Brinevex.Modularity.Infrastructure.Events;
using System;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when view is requested.
    /// </summary>
    public class ViewRequestEvent : CompositeEvent<ViewRequestPayload>
    {
    }

    public class ViewRequestPayload
    {
        public ViewRequestPayload()
        {
        }

        public ViewRequestPayload(string uri) : this()
        {
            Uri = uri;
        }

        public ViewRequestPayload(object content) : this()
        {
            Content = content;
        }

        /// <summary>
        /// Chains to the URI constructor, so both Uri and Refresh are set.
        /// </summary>
        public ViewRequestPayload(string uri, bool refresh) : this(uri)
        {
            Refresh = refresh;
        }

        public string Uri { get; set; }
        public bool Refresh { get; set; }
        public object Content { get; set; }
    }
}
