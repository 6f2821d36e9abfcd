/*
 * Walks through its Items one hint at a time, showing each in a Popup placed beside the step's
 * target. Each hint has a close button, which ends the tour with Closed, and a next button. The
 * next button advances, or on the last step ends the tour with Finished. isStarted makes Start run
 * once, and index remembers the current step so a reload reopens the same hint. End marks the tour
 * completed, empties the popup, raises the event and then detaches the tour from a Panel parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Shows its <see cref="Items"/> one after another as hints beside their targets. It starts when
    /// added to a panel (Items are set before that) and removes itself when it ends: Finished when the
    /// last hint is confirmed, Closed when the user closes it early or <see cref="Cancel"/> is called.
    /// </summary>
    public class GuidedTour : Control
    {
        public static readonly RoutedEvent BeginEvent = EventManager.RegisterRoutedEvent("Begin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GuidedTour));
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GuidedTour));
        public static readonly RoutedEvent FinishedEvent = EventManager.RegisterRoutedEvent("Finished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GuidedTour));

        /// <summary>
        /// StaysOpen keeps a hint up when the user clicks elsewhere; it closes only through
        /// ShowItem, End or Unloaded.
        /// </summary>
        private readonly Popup popup = new Popup { StaysOpen = true, AllowsTransparency = true };
        /// <summary>
        /// -1 means no hint has been shown yet, so a reload before the first step shows nothing.
        /// </summary>
        private int index = -1;
        private bool isStarted;

        public GuidedTour()
        {
            // A hidden host (e.g. an unselected tab) unloads the tour; its hint comes back with it.
            this.Loaded += (s, e) =>
            {
                // The first load starts the tour; a later load after an unload reopens the current
                // hint unless the tour has ended.
                if (!isStarted)
                    Start();
                else if (!IsCompleted && index >= 0)
                    ShowItem(index);
            };
            this.Unloaded += (s, e) => popup.IsOpen = false;
        }

        public event RoutedEventHandler Begin { add { AddHandler(BeginEvent, value); } remove { RemoveHandler(BeginEvent, value); } }
        public event RoutedEventHandler Closed { add { AddHandler(ClosedEvent, value); } remove { RemoveHandler(ClosedEvent, value); } }
        public event RoutedEventHandler Finished { add { AddHandler(FinishedEvent, value); } remove { RemoveHandler(FinishedEvent, value); } }

        public IList<GuidedTourItem> Items { get; set; }

        /// <summary>Name of the tour; hosts keep per-tour state under it.</summary>
        public string Context { get; set; }

        /// <summary>Scale applied to the hints.</summary>
        public double Scale { get; set; } = 1;

        /// <summary>True once the tour has ended, whichever way.</summary>
        public bool IsCompleted { get; private set; }

        /// <summary>True when the tour was ended by <see cref="Cancel"/>.</summary>
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            // After the tour has ended this does nothing, so IsCanceled stays false for a tour
            // that finished or that the user closed.
            if (IsCompleted)
                return;

            IsCanceled = true;
            End(ClosedEvent);
        }

        private void Start()
        {
            if (isStarted)
                return;

            isStarted = true;
            RaiseEvent(new RoutedEventArgs(BeginEvent, this));

            // With null or empty Items the tour raises Begin and then immediately Finished,
            // without showing a hint.
            if (Items == null || Items.Count == 0)
                End(FinishedEvent);
            else
                ShowItem(0);
        }

        private void ShowItem(int i)
        {
            index = i;
            var item = Items[i];
            var target = GetTarget(item);

            // Closing first so that reopening positions the popup for the new target and
            // placement.
            popup.IsOpen = false;
            popup.PlacementTarget = target;
            // Top, Left and Right map to the matching PlacementMode; Bottom and any other value
            // map to Bottom.
            popup.Placement = item.Placement == GuidedTourItem.ItemPlacement.Top ? PlacementMode.Top
                : item.Placement == GuidedTourItem.ItemPlacement.Left ? PlacementMode.Left
                : item.Placement == GuidedTourItem.ItemPlacement.Right ? PlacementMode.Right
                : PlacementMode.Bottom;
            // With 3 items, step i = 2 is the last one, so its next button reads OK and finishes
            // the tour.
            popup.Child = CreateHint(item, i == Items.Count - 1);
            popup.IsOpen = true;

            if (item.AutoFocus)
                target?.Focus();
        }

        private static FrameworkElement GetTarget(GuidedTourItem item)
        {
            if (item.Target != null && item.Target.IsVisible)
                return item.Target;

            // Falls back to the first visible alternate target; if none is visible, this returns
            // Target even when it is hidden or null, and target?.Focus then skips a null target.
            return item.AlternateTargets?.FirstOrDefault(x => x != null && x.IsVisible) ?? item.Target;
        }

        private UIElement CreateHint(GuidedTourItem item, bool isLast)
        {
            var close = new Button { Content = "\u2715", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(4, 0, 4, 0) };
            // A user close raises Closed but leaves IsCanceled false, which is what separates it
            // from Cancel.
            close.Click += (s, e) => End(ClosedEvent);

            var next = new Button { Content = isLast ? "OK" : "\u2192", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
            // index equals this hint's step because ShowItem set it, so index + 1 is the next
            // step.
            next.Click += (s, e) =>
            {
                if (isLast)
                    End(FinishedEvent);
                else
                    ShowItem(index + 1);
            };

            var panel = new StackPanel { MaxWidth = 300 };
            panel.Children.Add(close);
            panel.Children.Add(new TextBlock { Text = item.Title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = item.Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            panel.Children.Add(next);

            return new Border
            {
                Background = SystemColors.InfoBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                LayoutTransform = new ScaleTransform(Scale, Scale),
                Child = panel
            };
        }

        private void End(RoutedEvent routedEvent)
        {
            IsCompleted = true;
            popup.IsOpen = false;
            popup.Child = null;

            // Raised before the tour leaves its parent, so the event still bubbles up through the
            // tree. Removal happens only when the parent is a Panel.
            RaiseEvent(new RoutedEventArgs(routedEvent, this));

            (Parent as Panel)?.Children.Remove(this);
        }
    }
}
