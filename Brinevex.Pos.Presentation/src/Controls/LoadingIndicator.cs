using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Controls
{
    /// <summary>
    /// The busy indicator shown while work runs without reporting progress.
    /// </summary>
    public class LoadingIndicator : ProgressBar
    {
        public LoadingIndicator()
        {
            IsIndeterminate = true;
            Width = 200;
            Height = 8;
        }
    }
}
