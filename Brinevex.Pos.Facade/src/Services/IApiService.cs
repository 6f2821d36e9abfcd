using Brinevex.Pos.Core.Models;
using Brinevex.Realm.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Calls to the licence server on behalf of the signed-in account and this installation.
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// Reports this installation to the server and returns the update it offers, if any.
        /// </summary>
        Update CheckIn();

        Account GetAccount();

        IEnumerable<Store> GetStores(Guid accountId);

        StoreLicense GetLicense(Guid storeId);

        License CreateLicense(Guid storeId);

        /// <summary>
        /// Asks the server to e-mail the user a password reset code.
        /// </summary>
        ResponseMessage SendResetPasswordRequest(User user);

        /// <summary>
        /// Reports how this installation is set up and used.
        /// </summary>
        void SendUserData(UserData data);

        /// <summary>
        /// Sends the user's feedback message.
        /// </summary>
        void SendFeedback(UserFeedback feedback);
    }
}
