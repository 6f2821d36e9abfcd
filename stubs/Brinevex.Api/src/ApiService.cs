// Stand-in for the vendor's cloud account service, which can't be had here. Check-in offers the
// newest installer of the update folder that ApiSettings names; the licence server always refuses;
// account, store, password reset, user data and feedback calls fail as an unreachable service does.
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Realm.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Brinevex.Api
{
    public class ApiService : IApiService
    {
        public Update CheckIn()
        {
            var source = ApiSettings.Instance.UpdateSource;

            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
            {
                return null;
            }

            var newest = Directory.GetFiles(source, "*.exe")
                .Select(file => (File: file, Version: Version.TryParse(Path.GetFileNameWithoutExtension(file), out var version) ? version : null))
                .Where(x => x.Version != null)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();

            if (newest.File == null)
            {
                return null;
            }

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(newest.File))
            {
                return new Update
                {
                    Version = newest.Version.ToString(),
                    Url = new Uri(newest.File).AbsoluteUri,
                    MD5Hash = Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant()
                };
            }
        }

        public Account GetAccount() => throw Unreachable();

        public IEnumerable<Store> GetStores(Guid accountId) => throw Unreachable();

        public StoreLicense GetLicense(Guid storeId) => throw Refused();

        public License CreateLicense(Guid storeId) => throw Refused();

        public ResponseMessage SendResetPasswordRequest(User user) => throw Unreachable();

        public void SendUserData(UserData data) => throw Unreachable();

        public void SendFeedback(UserFeedback feedback) => throw Unreachable();

        private static WebException Unreachable() => new WebException("The account service can't be reached.", WebExceptionStatus.ConnectFailure);

        private static WebException Refused() => new WebException("The licence server refuses the request.", WebExceptionStatus.ProtocolError);
    }
}
