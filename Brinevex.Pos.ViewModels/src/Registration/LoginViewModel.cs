namespace Brinevex.Pos.ViewModels.Registration
{
    /// <summary>
    /// View model of the account sign-in window; the window disposes it when it closes.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
    }
}
