/*
 * Hosts the management screen: a tab per management plugin the user may open, a dialog overlay
 * driven by DialogViewEvent, and guided tours over the tabs. Tours run in rounds. The first round
 * takes tour elements with no RunAfter, and each GuidedTourFinishedEvent starts the round whose
 * RunAfter names the finished tour. Handlers subscribed in the constructor and in AddGuidedTour
 * are removed on unload, after every plugin is closed. Closing the page needs the consent of every
 * validated plugin.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Presentation.Views;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Views
{
    public partial class Default : BrinevexPage
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The last tour added to the grid. A tab change cancels it if it has not completed.
        /// </summary>
        private GuidedTour activeTour;

        public Default()
            : base()
        {
            this.InitializeComponent();

            // One tab for each management plugin whose access key the user holds
            this.tabControlMain.ItemsSource = BrinevexContainer.Resolve<ItemsLocator>()
                .GetItems<IManagementPlugin>(x => !x.Type.IsAbstract && !x.Type.IsInterface && typeof(IManagementPlugin).IsAssignableFrom(x.Type) && IsAccessible(x.Type))
                .OrderBy(x => x.DisplayIndex).ToList();

            // Dialog handling
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Subscribe(this.OnDialogRequest);
            this.tabControlMain.SelectionChanged += this.OnTabItemChanged;
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            // Guided tour
            Dispatcher.BeginInvoke(new Action(() =>
            {
                AddGuidedTour();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// A plugin type without an AccessKeyAttribute is shown to everyone. Otherwise the current
        /// user must be authorized for its key.
        /// </summary>
        private static bool IsAccessible(Type type)
        {
            var accessKey = type.GetCustomAttribute<AccessKeyAttribute>();

            return accessKey == null || Singleton<UserFacade>.Instance.IsAuthorized(accessKey.Key);
        }

        private void AddGuidedTour()
        {
            // A null runAfter selects the first round: elements that follow no other tour.
            var guideItems = this.GetGuideItems(null).ToList();

            if (guideItems.Any())
            {
                // Subscribes only when a first round exists, so later rounds never start without
                // one.
                EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>().Subscribe(this.RunNextGuidedTour);

                var tour = new GuidedTour
                {
                    Context = guideItems.First()?.Context
                };

                var items = this.CreateGuidedTourItems(guideItems);

                tour.Items = items;

                // set tour items before adding to visuals collection
                this.ContentGrid.Children.Add(tour);

                this.activeTour = tour;
            }
        }

        /// <summary>
        /// Keeps tab items that implement IGuidedTourElement, have a RunAfter equal to runAfter
        /// (null matches null) and are not yet executed.
        /// </summary>
        private IEnumerable<Pos.Core.IGuidedTourElement> GetGuideItems(String runAfter)
        {
            return this.tabControlMain.Items.Cast<IManagementPlugin>()
                .Where(x => x is Pos.Core.IGuidedTourElement &&
                    ((Pos.Core.IGuidedTourElement)x).RunAfter == runAfter &&
                    !((Pos.Core.IGuidedTourElement)x).IsExecuted).Cast<Pos.Core.IGuidedTourElement>();
        }

        /// <summary>
        /// For example, when a tour named "A" finishes, the elements whose RunAfter is "A" form the
        /// next tour, which replaces activeTour.
        /// </summary>
        private void RunNextGuidedTour(GuidedTourPayload payload)
        {
            // A finished tour with no name ends the chain.
            if (payload.GuidedTourName == null)
                return;

            var guideItems = this.GetGuideItems(payload.GuidedTourName).ToList();

            if (guideItems.Any())
            {
                var context = guideItems.First()?.Context;

                var items = this.CreateGuidedTourItems(guideItems);

                if (items.Any())
                {
                    var tour = new GuidedTour
                    {
                        Context = context
                    };

                    tour.Items = items;

                    // set tour items before adding to visuals collection
                    this.ContentGrid.Children.Add(tour);

                    this.activeTour = tour;
                }
            }
        }

        private List<GuidedTourItem> CreateGuidedTourItems(IEnumerable<Pos.Core.IGuidedTourElement> guideItems)
        {
            var items = new List<GuidedTourItem>();

            foreach (var item in guideItems)
            {
                // The tab container that hosts the plugin. It is null if the container has not
                // been generated, which leaves the item without a target.
                var target = this.tabControlMain.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                items.Add(new GuidedTourItem
                {
                    Content = item.GuidedTourItem.Content,
                    Title = item.GuidedTourItem.Title,
                    Target = target,
                    Placement = GuidedTourItem.ItemPlacement.Bottom
                });
            }

            return items;
        }

        private void OnTabItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, so only the tab
            // control's own changes are handled.
            if (e.OriginalSource != this.tabControlMain)
            {
                return;
            }

            this.tbSelectedTabName.Text = (this.tabControlMain.SelectedItem as IManagementPlugin)?.DisplayName;

            if (this.activeTour != null &&
                !this.activeTour.IsCompleted)
            {
                this.activeTour.Cancel();
            }
        }

        private void OnDialogRequest(DialogViewPayload payload)
        {
            // Invoke runs the change on the page's dispatcher and blocks the publisher until it
            // has run.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
            {
                if (payload.IsVisible)
                {
                    this.dialogTitle.Text = payload.Title;
                    this.dialogContentPresenter.Content = payload.Content;
                    this.dialogGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    this.dialogGrid.Visibility = Visibility.Collapsed;

                    // Hide keyboard
                    EventAggregator.Instance.GetEvent<KeyboardEvent>()
                        .Publish(new KeyboardVisibilityPayload(false));

                    // Hiding disposes the view model of the shown content, except a
                    // ManagementViewModelBase, which is not disposed here.
                    if (this.dialogContentPresenter.Content is FrameworkElement el &&
                        el.DataContext is ViewModelBase vm &&
                        !(el.DataContext is Pos.Management.ViewModels.ManagementViewModelBase))
                    {
                        vm.Dispose();
                    }
                }
            }));
        }

        private void OnCloseDialog(object sender, RoutedEventArgs e)
        {
            // Hide keyboard
            EventAggregator.Instance.GetEvent<KeyboardEvent>()
                .Publish(new KeyboardVisibilityPayload(false));

            // Goes through the same path as a hide request, so the view model is disposed in the
            // same way.
            this.OnDialogRequest(new DialogViewPayload(false));
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            // Every plugin is closed before the handlers are removed.
            foreach (var plugin in this.tabControlMain.Items.OfType<IManagementPlugin>())
            {
                plugin.Close();
            }

            this.tabControlMain.SelectionChanged -= this.OnTabItemChanged;
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Unsubscribe(this.OnDialogRequest);
            EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>().Unsubscribe(this.RunNextGuidedTour);
        }

        public override void OnClose(object sender, RoutedEventArgs e)
        {
            // The first plugin whose CanClose returns false cancels the close. The rest are not
            // asked.
            foreach (var i in this.tabControlMain.Items.OfType<IValidatedManagementPlugin>())
            {
                if (!i.CanClose())
                {
                    return;
                }
            }

            // Reruns the current workflow task with reload set to true.
            this.Close(true);

            return;
        }
    }
}
