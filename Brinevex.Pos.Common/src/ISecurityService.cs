using System;

namespace Brinevex.Pos.Common
{ 
    /// <summary>
    /// Provides user lookup methods.
    /// </summary>
    public interface ISecurityService
    {
        /// <summary>
        /// The result is reported through this event, since Authorize returns nothing.
        /// </summary>
        event EventHandler<AuthorizationEventArgs> AuthorizationCompleted;

        /// <summary>
        /// Requests authorization for specified <paramref name="payload"/>.
        /// </summary>
        /// <param name="payload">Authorization payload.</param>
        void Authorize(AuthorizationPayload payload);
    }
}
