using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when user property data request is required.
    /// </summary>
    public class UserDataQueryEvent<T> : CompositeEvent<UserDataQueryPayload<T>>
    {   
    }

    /// <summary>
    /// Sent out with only PropertyName set; a handler fills Data and sets IsHandled. Without that,
    /// Data keeps default(T).
    /// </summary>
    public class UserDataQueryPayload<T>
    { 
        public UserDataQueryPayload(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Holds query results, if any.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Sent to notify request has been processed. If result is true, <see cref="Data"/> will be set to required type.
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        /// Gets query property name.
        /// </summary>
        public string PropertyName { get; private set; }
    }
}
