/*
 * Builds a bar of buttons: the constructor sets the new-order button's visibility from application
 * settings and, on a first run, adds a one-step guided tour. On its first Loaded event, the
 * control reads a MainViewModel from its DataContext. It appends one payment button per
 * non-default quick payment type, each wired to the shared PaymentCommand. It then shows the
 * separator only if some button before the save-order button, or some plugin, is visible. The
 * settings button opens whatever Flyout is bound to the Flyout property, and plugin buttons call
 * Initialize on their data context.
 */
namespace Brinevex.Pos.Presentation.Views.Partials
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Brinevex.Pos.Core;
    using Brinevex.Pos.ViewModels;
    using Brinevex.Wpf.Toolkit.Controls;
    using Brinevex.Common.Text;

    public partial class ButtonBar : UserControl
    {
        /// <summary>
        /// Backing store for Flyout; the metadata sets no default, so the value stays null until a
        /// binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty FlyoutProperty =
            DependencyProperty.Register("Flyout", typeof(Flyout), typeof(ButtonBar), new UIPropertyMetadata());

        private const string RESOURCE_KEY_FUNCTIONAL_BUTTON_STYLE = "FunctionalButtonStyle";
        private const string RESOURCE_KEY_ACTIONAL_BUTTON_STYLE = "ActionButtonStyle";
        private const string RESOURCE_KEY_SECOND_LINE_TEXT = "SecondLineText";
        private const string RESOURCE_KEY_FIRST_LINE_TEXT = "FirstLineText";
        private const string RESOURCE_KEY_ICON_PAYMENT_METHOD = "IconPaymentMetod";

        /// <summary>
        /// Static, so it is shared by every ButtonBar in the process: once one instance adds the
        /// tour, later instances skip it even while Session.IsFirstRun is still true.
        /// </summary>
        private static bool isTourExecuted;

        public ButtonBar()
        {
            this.InitializeComponent();
            // Shown only when floor plans are off and the button bar configuration allows a new
            // sale.
            this.btnNewOrder.Visibility = !ApplicationData.Instance.IsUsingFloorPlans && ApplicationData.Instance.ButtonBarConfig.IsNewSaleVisible ? Visibility.Visible : Visibility.Collapsed;

            // Add Guided tour if application starts for first time. Executed only first time ButtonBar is loaded.
            if (!isTourExecuted && Session.IsFirstRun)
            {
                this.AddGuidedTour();
            }

            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the build run once; Loaded fires again whenever the
            // control re-enters the visual tree, which would otherwise append duplicate payment
            // buttons.
            this.Loaded -= this.OnLoaded;

            // Requires the DataContext to be a MainViewModel by the time Loaded fires, since the
            // loop below dereferences it.
            var viewModel = this.DataContext as MainViewModel;

            foreach (var item in viewModel.QuickPaymentTypes)
            {
                if (!item.IsDefault)
                {
                    // Keeps the text after the first '+', so "Ctrl+F5" gives "F5"; with no '+',
                    // IndexOf returns -1 and the whole key is kept.
                    var shortcut = item.IsShortcutKeyAssigned ? item.ShortcutKey.Substring(item.ShortcutKey.IndexOf("+") + 1) : item.PaymentType.Name;

                    var grid = new Grid();
                    // Row 0 fills the remaining height with the key label or icon; row 1 sizes to
                    // the payment name.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    if (item.IsShortcutKeyAssigned)
                    {
                        grid.Children.Add(new TextBlock { Text = shortcut, Style = Resources[RESOURCE_KEY_FIRST_LINE_TEXT] as Style });
                        // Both text blocks sit in row 0, so the small "CTRL" label overlays the
                        // top-left corner of the key text.
                        grid.Children.Add(new TextBlock { Text = "CTRL", FontSize = 8, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Opacity = 0.7 });
                    }
                    else
                    {
                        var path = new Path()
                        {
                            Data = Resources[RESOURCE_KEY_ICON_PAYMENT_METHOD] as Geometry,
                            Stretch = Stretch.Uniform,
                            Margin = new Thickness(5)
                        };

                        // The icon's fill follows the enclosing Button's Foreground, so it tracks
                        // the button style's colour changes.
                        path.SetBinding(Shape.FillProperty, new Binding("Foreground") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Button), 1) });

                        grid.Children.Add(path);
                    }

                    var textBlock = new TextBlock
                    {
                        Text = item.PaymentType.Name,
                        Style = item.IsShortcutKeyAssigned ? Resources[RESOURCE_KEY_SECOND_LINE_TEXT] as Style : null,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        FontWeight = FontWeights.SemiBold
                    };

                    Grid.SetRow(textBlock, 1);

                    grid.Children.Add(textBlock);

                    // Passing the payment type as the parameter lets the one PaymentCommand tell
                    // the buttons apart.
                    var button = new Button
                    {
                        Command = viewModel.PaymentCommand,
                        MinWidth = 100,
                        Style = this.Resources[item.IsShortcutKeyAssigned ? RESOURCE_KEY_FUNCTIONAL_BUTTON_STYLE : RESOURCE_KEY_ACTIONAL_BUTTON_STYLE] as Style,
                        CommandParameter = item.PaymentType,
                        Content = grid,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch
                    };

                    // Appended at the end of the panel, so if the save-order button is a child,
                    // these come after it and are not counted by the check below.
                    this.wrapPanel.Children.Add(button);
                }
            }

            var isAnyVisible = false;
            // This is -1 when the save-order button is not in the panel; the loop then runs zero
            // times, and only plugins decide.
            var saveIndex = this.wrapPanel.Children.IndexOf(this.btnSaveOrder);

            for (var i = 0; i < saveIndex; i++)
            {
                if (this.wrapPanel.Children[i] is Button && this.wrapPanel.Children[i].Visibility == Visibility.Visible)
                {
                    isAnyVisible = true;

                    break;
                }
            }

            // Plugins are consulted only when no earlier button is visible, and only items
            // implementing IPresentationPlugin count.
            if (!isAnyVisible && this.btnBarPluginPresenter.HasItems)
            {
                isAnyVisible = this.btnBarPluginPresenter.Items.OfType<IPresentationPlugin>().Any(x => x.IsVisible);
            }

            this.separator.Visibility = isAnyVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AddGuidedTour()
        {
            isTourExecuted = true;

            // A single step, placed below the menu button, with its title and text looked up by
            // translation key.
            var tour = new GuidedTour { Context = "MAIN_MENU" };
            tour.Items = new[]
            {
                new GuidedTourItem {
                    Content = TranslationService.GetTranslation("Guide.Menu.Content"),
                    Title = TranslationService.GetTranslation("Guide.Menu.Title"),
                    Target = this.btnMenu,
                    Placement = GuidedTourItem.ItemPlacement.Bottom
                }
            };

            // Added to ContentGrid so the tour is laid out over the bar's content.
            this.ContentGrid.Children.Add(tour);
        }

        /// <summary>
        /// A plugin of the "ButtonBar" region runs its action.
        /// </summary>
        private void OnPluginSelected(object sender, RoutedEventArgs e)
        {
            ((Brinevex.Modularity.IPluggable)((FrameworkElement)sender).DataContext).Initialize();
        }

        private void OnShowSettings(object sender, RoutedEventArgs e)
        {
            // With no Flyout bound, the settings button does nothing.
            if (this.Flyout != null)
            {
                this.Flyout.IsOpen = true;
            }
        }

        public Flyout Flyout
        {
            get { return (Flyout)this.GetValue(FlyoutProperty); }
            set { this.SetValue(FlyoutProperty, value); }
        }
    }
}
