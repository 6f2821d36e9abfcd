namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Which buttons the sales screen's button bar shows.
    /// </summary>
    public class ButtonBarConfig
    {
        public bool IsNewSaleVisible { get; set; } = true;
    }
}
