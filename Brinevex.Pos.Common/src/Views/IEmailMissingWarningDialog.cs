namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Warns that a user who administers the program has no email to reset a password with, and
    /// asks whether to save anyway.
    /// </summary>
    public interface IEmailMissingWarningDialog : IModalDialog
    {
    }
}
