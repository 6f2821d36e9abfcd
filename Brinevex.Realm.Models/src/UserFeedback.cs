using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// A feedback message of the user to the cloud service, with the installation and licence it
    /// comes from.
    /// </summary>
    public class UserFeedback
    {
        public string Email { get; set; }

        public string Message { get; set; }

        public int MaxRating { get; set; }

        public Guid DeviceId { get; set; }

        public Guid? LicenseId { get; set; }
    }
}
