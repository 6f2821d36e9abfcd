namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Tells whether the saved settings take effect only after a restart.
    /// </summary>
    public class SettingsChangedPayload
    {
        public bool IsRestartRequired { get; set; }
    }
}
