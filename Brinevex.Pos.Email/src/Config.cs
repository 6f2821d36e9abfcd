namespace Brinevex.Pos.Email
{
    /// <summary>
    /// The e-mail account that reports and messages are sent through: its SMTP server and sender.
    /// </summary>
    [Core.Configuration("Config.xml", "Brinevex.Pos.Email", true)]
    public class Config : Core.Configuration<Config>
    {
        public string Server { get; set; }

        public int Port { get; set; } = 25;

        public bool EnableSsl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Sender { get; set; }
    }
}
