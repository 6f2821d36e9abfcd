using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System;
using System.Net;
using System.Net.Mail;

namespace Brinevex.Pos.Email.Services
{
    // The payload that IEmailService takes, which has Cc; this part's own EmailPayload has none.
    using EmailPayload = Core.Models.Email.EmailPayload;

    /// <summary>
    /// Sends through the SMTP server that the settings name, as their sender; configured once the
    /// server and the sender are set.
    /// </summary>
    public class EmailService : IEmailService
    {
        private static Config Config => Configuration<Config>.Instance;

        public bool IsConfigured => !string.IsNullOrWhiteSpace(Config.Server) && !string.IsNullOrWhiteSpace(Config.Sender);

        public void Send(EmailPayload payload)
        {
            if (!IsConfigured)
            {
                throw new InvalidOperationException(TranslationService.GetTranslation("Email.Error.NotConfigured"));
            }

            using (var message = new MailMessage { From = new MailAddress(Config.Sender), Subject = payload.Subject, Body = payload.Body })
            using (var client = new SmtpClient(Config.Server, Config.Port) { EnableSsl = Config.EnableSsl })
            {
                // Addresses may be listed with commas, as the report recipients are.
                message.To.Add(payload.To);
                if (!string.IsNullOrWhiteSpace(payload.Cc))
                {
                    message.CC.Add(payload.Cc);
                }
                if (!string.IsNullOrWhiteSpace(payload.Bcc))
                {
                    message.Bcc.Add(payload.Bcc);
                }
                if (payload.BccSelf)
                {
                    message.Bcc.Add(Config.Sender);
                }
                payload.Attachments.ForEach(x => message.Attachments.Add(new Attachment(x)));

                if (!string.IsNullOrEmpty(Config.Username))
                {
                    client.Credentials = new NetworkCredential(Config.Username, Config.Password);
                }

                client.Send(message);
            }
        }
    }
}
