namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// A modal dialog shown docked to the top of the main window instead of in the middle.
    /// </summary>
    public interface ITopDialog : IModalDialog
    {
    }
}
