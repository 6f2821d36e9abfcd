namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Asks whether to print with the standard template after the user's own template failed.
    /// </summary>
    public interface ICustomTemplateErrorDialog : IModalDialog
    {
    }
}
