using Brinevex.Pos.Core.Models.Email;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Email service allows sending emails through configured account.
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Sends email message to specified recipients.
        /// </summary>
        void Send(EmailPayload payload);

        /// <summary>
        /// Gets the value that determines if email account is configured.
        /// </summary>
        bool IsConfigured { get; }
    }
}
