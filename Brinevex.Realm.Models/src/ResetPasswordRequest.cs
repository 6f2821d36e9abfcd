using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// Identifies a password reset of one user of one installation.
    /// </summary>
    public class ResetPasswordRequest
    {
        public Guid ApplicationId { get; set; }

        public string Email { get; set; }

        public object UserId { get; set; }

        /// <summary>
        /// The text whose hash the reset code carries, e.g. "&lt;application id&gt;:a@b.c:7".
        /// </summary>
        public string GetToken()
        {
            return string.Join(":", ApplicationId, Email, UserId);
        }
    }
}
