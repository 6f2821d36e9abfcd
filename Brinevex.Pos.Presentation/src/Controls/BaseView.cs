using Brinevex.Wpf.Toolkit.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Brinevex.Pos.Presentation.Controls
{
    /// <summary>
    /// The frame of a management tab: its content, and a flyout on the right that shows an editor
    /// under a title. The flyout's content is the editor itself (FlyoutContent).
    /// </summary>
    public class BaseView : Grid
    {
        private readonly TextBlock title = new TextBlock { Margin = new Thickness(10, 10, 10, 0), FontWeight = FontWeights.Bold };

        public BaseView()
        {
            Flyout = new Flyout { Width = 400 };

            title.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = Flyout });

            var panel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right, Background = SystemColors.WindowBrush };
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(Flyout);
            SetZIndex(panel, 1);

            Children.Add(panel);
        }

        public Flyout Flyout { get; }

        public object FlyoutContent
        {
            get { return Flyout.Content; }
            set { Flyout.Content = value; }
        }

        public string FlyoutTitle
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public double FlyoutSize
        {
            get { return Flyout.Width; }
            set { Flyout.Width = value; }
        }
    }
}
