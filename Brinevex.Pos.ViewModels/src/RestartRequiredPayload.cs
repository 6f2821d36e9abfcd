/*
 * Carries whether a change needs a restart, with an optional message that defaults to null.
 */
namespace Brinevex.Pos.ViewModels
{
    public class RestartRequiredPayload
    {
        public RestartRequiredPayload(bool isRestartRequired, string message = null)
        {
            IsRestartRequired = isRestartRequired;
            Message = message;
        }

        public bool IsRestartRequired { get; }

        public string Message { get; }
    }
}
