using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Presentation.Behaviors;
using Brinevex.Pos.Presentation.Controls;
using Brinevex.Pos.Presentation.Views;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Presentation.Controls.Touch.Keyboard;
using Brinevex.Common.Logging;
using System.ComponentModel;
using Brinevex.Workflow;
namespace Brinevex.Pos
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Guards OnStateChanged against re-entry. ShowFullScreen changes WindowState twice, and
        /// each change raises OnStateChanged. Without this flag, reaching Maximized would call
        /// ShowFullScreen again from inside itself.
        /// </summary>
        private bool _inStateChange;
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string currentPageSource;

        /// <summary>
        /// Indicates whether keyboard should be visible.
        /// </summary>
        private bool _isKeyboardVisible;

        /// <summary>
        /// Keyboard show animation
        /// </summary>
        private ThicknessAnimation _showKeyboardAnimation;

        /// <summary>
        /// Keyboard hide animation
        /// </summary>
        private ThicknessAnimation _hideKeyboardAnimation;

        /// <summary>
        /// Keyboard show animation
        /// </summary>
        private ThicknessAnimation _showNumericKeyboardAnimation;

        /// <summary>
        /// Keyboard hide animation
        /// </summary>
        private ThicknessAnimation _hideNumericKeyboardAnimation;

        /// <summary>
        /// Backdrop visibility
        /// </summary>
        private bool _isBackdropVisible;

        /// <summary>
        /// Dialog visibility
        /// </summary>
        private bool _isDialogVisible;
        
        /// <summary>
        /// Currently displayed dialog content.
        /// </summary>
        private object _dialogContent;

        /// <summary>
        /// Top-dialog visiblity
        /// </summary>
        private bool _isTopDialogVisible;

        /// <summary>
        /// Currently displayed top dialog content.
        /// </summary>
        private IModalDialog _topDialog;

        /// <summary>
        /// Busy indicator content
        /// </summary>
        private object _busyIndicatorContent;

        /// <summary>
        /// Gets or sets whether the busy indicator is visible.
        /// </summary>
        private bool _isBusy;

        private string _busyIndicatorMessage;
        private object _busyIndicatorIcon;

        private bool isMouseDownOnBackdrop;
        private List<IAnnouncementsProvider> _announcementsProviders;

        #endregion

        #region Properties

        /// <summary>
        /// Gets lazy loaded list of <see cref="IAnnouncementsProvider"/> items.
        /// </summary>
        private List<IAnnouncementsProvider> AnnouncementsProviders
        {
            get
            {
                // Providers are resolved and initialized on first use, after bootstrap, so items
                // from all plugins are available. Initialize runs once per provider.
                if (_announcementsProviders == null)
                {
                    // Get all items and initialize them. This is done late because all plugins
                    // have to be loaded first so that providers are available.
                    _announcementsProviders = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IAnnouncementsProvider>().ToList();
                    _announcementsProviders.ForEach(provider => provider.Initialize());
                }

                return _announcementsProviders;
            }
        }


        /// <summary>
        /// Gets announcements.
        /// </summary>
        private ObservableCollection<Announcement> Announcements { get; } = new ObservableCollection<Announcement>();

        #endregion

        #region Animations

        /// <summary>
        /// The keyboard closed margin
        /// </summary>
        Thickness keyboardClosedMargin = new Thickness(0, 0, 0, -350);

        /// <summary>
        /// The keyboard open margin
        /// </summary>
        Thickness keyboardOpenMargin = new Thickness(0, 5, 0, 20);

        /// <summary>
        /// The keyboard animation duration
        /// </summary>
        int keyboardAnimationDurationMilliseconds = 100;

        /// <summary>
        /// The modal dialog queue
        /// </summary>
        Queue<ModalDialogPayload> modalDialogQueue = new Queue<ModalDialogPayload>();

        /// <summary>
        /// Gets keyboard show animation.
        /// </summary>
        private ThicknessAnimation ShowKeyboardAnimation
        {
            get
            {
                if (_showKeyboardAnimation == null)
                {
                    _showKeyboardAnimation = new ThicknessAnimation
                    {
                        From = keyboardClosedMargin,
                        To = keyboardOpenMargin,
                        Duration = TimeSpan.FromMilliseconds(keyboardAnimationDurationMilliseconds),
                        EasingFunction = new CircleEase { EasingMode = EasingMode.EaseInOut }
                    };

                    // A frozen animation is created once, is read-only, and is reused for every
                    // show.
                    _showKeyboardAnimation.Freeze();
                }

                return _showKeyboardAnimation;
            }
        }

        /// <summary>
        /// Gets keyboard hide animation.
        /// </summary>
        private ThicknessAnimation HideKeyboardAnimation
        {
            get
            {
                if (_hideKeyboardAnimation == null)
                {
                    _hideKeyboardAnimation = new ThicknessAnimation
                    {
                        From = keyboardOpenMargin,
                        To = keyboardClosedMargin,
                        Duration = TimeSpan.FromMilliseconds(keyboardAnimationDurationMilliseconds),
                        EasingFunction = new CircleEase { EasingMode = EasingMode.EaseInOut }
                    };

                    // Completed must be attached before Freeze, because a frozen timeline cannot
                    // be modified afterwards.
                    _hideKeyboardAnimation.Completed += OnHideKeyboardAnimationCompleted;
                    _hideKeyboardAnimation.Freeze();
                }

                return _hideKeyboardAnimation;
            }
        }

        /// <summary>
        /// Gets keyboard show animation.
        /// </summary>
        private ThicknessAnimation ShowNumericKeyboardAnimation
        {
            get
            {
                if (_showNumericKeyboardAnimation == null)
                {
                    _showNumericKeyboardAnimation = new ThicknessAnimation
                    {
                        From = new Thickness(0, -300, 0, 0),
                        To = new Thickness(0),
                        Duration = TimeSpan.FromMilliseconds(keyboardAnimationDurationMilliseconds),
                    };

                    _showNumericKeyboardAnimation.Freeze();
                }

                return _showNumericKeyboardAnimation;
            }
        }

        /// <summary>
        /// Gets keyboard hide animation.
        /// </summary>
        private ThicknessAnimation HideNumericKeyboardAnimation
        {
            get
            {
                if (_hideNumericKeyboardAnimation == null)
                {
                    _hideNumericKeyboardAnimation = new ThicknessAnimation
                    {
                        From = new Thickness(0),
                        To = new Thickness(0, -300, 0, 0),
                        Duration = TimeSpan.FromMilliseconds(100)
                    };

                    _hideNumericKeyboardAnimation.Completed += OnHideNumericKeyboardAnimationCompleted;
                    _hideNumericKeyboardAnimation.Freeze();
                }

                return _hideNumericKeyboardAnimation;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region C-tors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                FlowDirection = ApplicationData.Instance.FlowDirection;

                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Subscribe(OnViewRequest);
                EventAggregator.Instance.GetEvent<ModalDialogEvent>().Subscribe(OnModalDialog);
                EventAggregator.Instance.GetEvent<BusyEvent>().Subscribe(OnIsBusyChanged);
                EventAggregator.Instance.GetEvent<BusyProgressEvent>().Subscribe(OnBusyProgressChanged);
                EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe(OnBootstrapCompleted);
                EventAggregator.Instance.GetEvent<AnnouncementsEvent>().Subscribe(OnAnnouncement);

                CommandBindings.Add(new CommandBinding(PosCommands.FullScreen, OnFullScreen));
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnClose));
                CommandBindings.Add(new CommandBinding(CustomCommands.CloseAnnouncement, OnCloseAnnouncement));

                // F11 toggles full screen, with no modifier keys.
                InputBindings.Add(new KeyBinding(PosCommands.FullScreen, Key.F11, ModifierKeys.None));

                AttachTextBoxKeyboardEvents();

                // init keyboard listener
                EventAggregator.Instance.GetEvent<KeyboardEvent>().Subscribe(OnShowKeyboard);

                EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);

                // process fullscreen when MainWindow is loaded.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Runs at Loaded priority, after the window's first load. A page that loaded
                    // earlier is requested again, so the frame gets its DataContext from the
                    // current workflow.
                    if (currentPageSource != null)
                    {
                        OnViewRequest(new ViewRequestPayload(currentPageSource));
                    }

                    if (ApplicationData.Instance.FullScreen)
                    {
                        ShowFullScreen();
                    }

                    Activate();

                    Focus();

                    if (ApplicationData.Instance.IsTouchScreen)
                    {
                        logger.Debug("Touch screen mode enabled. Removing cursor.");
                        // Touch screens hide the mouse cursor for the whole window.
                        Cursor = Cursors.None;
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);

                // Persists settings such as Scale and FullScreen. Every exception is logged and
                // swallowed, so a failed save never stops the window from closing.
                Closing += (sender, e) =>
                {
                    try
                    {
                        ApplicationData.Instance.Save();
                    }
                    catch (System.IO.IOException ex)
                    {
                        // ignore
                        logger.Error(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                };

                this.announcementsControl.ItemsSource = Announcements;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the text box keyboard events.
        /// </summary>
        private void AttachTextBoxKeyboardEvents()
        {
            // Class handlers apply to every TextBox in the process, not only to those in this
            // window. Mouse-down and keyboard focus both lead to the same handler.
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.MouseDownEvent, new RoutedEventHandler(OnTextBoxGotFocus));
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(OnTextBoxGotFocus));

            EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(OnTextBoxGotFocus));
            EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.MouseDownEvent, new RoutedEventHandler(OnTextBoxGotFocus));
        }

        /// <summary>
        /// Called when full screen is triggered.
        /// </summary>
        /// <param name="e"></param>
        private void OnFullScreen(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleFullScreen();
        }

        /// <summary>
        /// Toogles fullscreen property and resets window size.
        /// </summary>
        private void ToggleFullScreen()
        {
            // The flag is kept in application settings. It is saved on close and read in the
            // constructor, so the next start opens in the same mode.
            ApplicationData.Instance.FullScreen = !ApplicationData.Instance.FullScreen;

            if (ApplicationData.Instance.FullScreen)
            {
                ShowFullScreen();
            }
            else
            {
                RestoreWindowState();
            }
        }        

        /// <summary>
        /// Called when a view-request has been made, changes current page.
        /// </summary>
        /// <param name="payload"></param>
        private void OnViewRequest(ViewRequestPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }
            // A request needs either a Uri or Content. When both are given, Content wins.
            if (string.IsNullOrEmpty(payload.Uri) && payload.Content == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (this.mainFrame != null)
            {
                // Set view model for main frame.
                var current = BrinevexContainer.Resolve<WorkflowExecutor>().Current;

                // The frame's DataContext is the workflow's "VIEW_MODEL" variable, or the window's
                // own DataContext when that variable is null. It is assigned only when it differs,
                // and left unchanged when no workflow is current.
                if (current != null)
                {
                    var viewModel = current.GetVariable("VIEW_MODEL");

                    // If main frame hasn't already 
                    // assigned view model, do it here.
                    if (viewModel != null)
                    {
                        if (this.mainFrame.DataContext != viewModel)
                        {
                            this.mainFrame.DataContext = viewModel;
                        }
                    }
                    else
                    {
                        if (this.mainFrame.DataContext != this.DataContext)
                        {
                            this.mainFrame.DataContext = this.DataContext;
                        }
                    }
                }

                // Navigate to specified uri.
                if (payload.Content != null)
                {
                    // Directly navigate to content without reinitializing new instance.
                    this.mainFrame.Navigate(payload.Content);
                }
                else
                {
                    // A leading "/" is dropped before comparing with the last loaded page. For
                    // example, "/Pages/Sale.xaml" is compared as "Pages/Sale.xaml".
                    bool isSamePage = (payload.Uri.StartsWith("/") ? payload.Uri.Substring(1): payload.Uri) == currentPageSource;
                    
                    // A request only counts as the same page when the frame has a URI source.
                    // Otherwise the frame navigates again and creates a new page instance.
                    if (this.mainFrame.Source != null && isSamePage)
                    {
                        // Refresh page if isRefresh is true.
                        if (payload.Refresh)
                        {
                            this.mainFrame.Refresh();
                        }
                        else if (this.mainFrame.Content is BrinevexPage brinevexPage)
                        {
                            // if page from same context activate it.
                            brinevexPage.Activate();
                        }
                    }
                    else
                    {
                        this.mainFrame.Navigate(new Uri(payload.Uri, UriKind.RelativeOrAbsolute));
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for main frame. Stores the source of the loaded page.
        /// </summary>
        private void OnMainFrameLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Null after navigating to an object rather than a URI, so the next URI request never
            // counts as the same page.
            currentPageSource = e.Uri?.ToString();
        }

        /// <summary>
        /// Called when modal dialog should be displayed.
        /// </summary>
        /// <param name="obj"></param>
        private void OnModalDialog(ModalDialogPayload payload)
        {
            // A null payload counts as "not busy". Busy is cleared before the dialog is shown:
            // clearing busy content hides the backdrop, and showing the dialog then turns the
            // backdrop back on.
            if (IsBusy)
            {
                // Remove busy indicators if modal dialog has to be displayed.
                OnIsBusyChanged(null);
            }

            // Display as regular modal dialog if not top-dialog.
            if (payload.Content is ITopDialog dialog)
            {
                ShowTopWindowDialog(payload);
            }
            else
            {
                ShowStandardDialog(payload);
            }
        }

        /// <summary>
        /// Called when dialog should be displayed in the default windows modal dialog position.
        /// </summary>
        /// <param name="payload"></param>
        private void ShowStandardDialog(ModalDialogPayload payload)
        {
            // Setting DialogContent also sets IsDialogVisible from whether it is null.
            this.DialogContent = payload.Content;
            this.IsDialogVisible = true;

            ProcessModalDialog(payload);

            // Runs as soon as ProcessModalDialog returns. Result is read from DialogResult just
            // before, so the dialog is expected to have closed by then.
            this.IsDialogVisible = false;
            this.DialogContent = null;
        }

        /// <summary>
        /// Called when modal dialog should be displayed as top-window dialog (docked to top of the main window).
        /// </summary>
        /// <param name="content"></param>
        private void ShowTopWindowDialog(ModalDialogPayload payload)
        {
            // Only one top dialog is shown at a time. A queued payload returns to its publisher at
            // once with Result not yet set. It is shown later, from HideTopDialog.
            if (this.IsTopDialogVisible)
            {
                this.modalDialogQueue.Enqueue(payload);
                return;
            }

            OpenTopDialog(payload);
        }

        /// <summary>
        /// Opens top dialog.
        /// </summary>
        private void OpenTopDialog(ModalDialogPayload payload)
        {
            this.IsTopDialogVisible = true;
            this.TopDialog = payload.Content;

            // The top dialog slides down from a top margin of -300 to 0 over 100 ms. It reuses the
            // numeric keyboard show animation.
            this.topDialogContainer.BeginAnimation(MarginProperty, ShowNumericKeyboardAnimation);

            ProcessModalDialog(payload);

            HideTopDialog();
        }

        /// <summary>
        /// Processes the modal dialog.
        /// </summary>
        /// <param name="payload"></param>
        private void ProcessModalDialog(ModalDialogPayload payload)
        {
            // Makes the page behind the dialog unfocusable, so Tab cannot move into it while the
            // dialog is open. Focus is restored after ShowDialog returns.
            SetMainFrameFocusProperties(false);

            // Makes commands re-check CanExecute, because their state can depend on whether a
            // dialog is open.
            CommandManager.InvalidateRequerySuggested();

            payload.Content.ShowDialog();

            SetMainFrameFocusProperties(true);

            payload.Result = payload.Content.DialogResult;

            // Deferred to Background priority so it runs after pending layout and input. Focus
            // then returns to the page and moves to its first tab stop.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (mainFrame.Content is FrameworkElement)
                {
                    FocusManager.SetFocusedElement(this, mainFrame.Content as FrameworkElement);
                    (mainFrame.Content as FrameworkElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Sets focus properties for main frame.
        /// </summary>
        /// <param name="enabled"></param>
        private void SetMainFrameFocusProperties(bool enabled)
        {
            KeyboardNavigation.SetTabNavigation(this.mainFrame, enabled ? KeyboardNavigationMode.Local : KeyboardNavigationMode.None);
            KeyboardNavigation.SetIsTabStop(this.mainFrame, enabled);

            this.mainFrame.IsTabStop = enabled;
            this.mainFrame.Focusable = enabled;
        }

        /// <summary>
        /// Hides the top dialog.
        /// </summary>
        private void HideTopDialog()
        {
            // Runs at Loaded priority, after the dialog that just returned. IsTopDialogVisible
            // stays true while the next queued payload opens, so the backdrop does not flicker and
            // new top dialogs keep queuing. Queued dialogs open in the order they arrived.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.modalDialogQueue.Count == 0)
                {
                    this.IsTopDialogVisible = false;
                    this.TopDialog = null;
                }
                else
                {
                    OpenTopDialog(this.modalDialogQueue.Dequeue());
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Called when hide keyboard animation is completed.
        /// </summary>
        private void OnHideNumericKeyboardAnimationCompleted(object sender, EventArgs e)
        {
            this.IsTopDialogVisible = false;
            this.TopDialog = null;
        }

        /// <summary>
        /// Goes full-screen.
        /// </summary>
        private void ShowFullScreen()
        {
            // The order matters. The window drops to Normal, changes style and resize mode, then
            // maximizes again, so the maximized bounds are worked out with the borderless style.
            // Both WindowState changes happen while _inStateChange is true, so OnStateChanged
            // ignores them.
            _inStateChange = true;

            // http://stackoverflow.com/questions/1484885/how-to-properly-set-a-wpf-window-to-fullscreen
            this.WindowState = WindowState.Normal;
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowState = WindowState.Maximized;

            _inStateChange = false;
        }

        /// <summary>
        /// Restores window state.
        /// </summary>
        private void RestoreWindowState()
        {
            // WindowState is left unchanged, so a maximized window stays maximized but gets its
            // border back.
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.ResizeMode = ResizeMode.CanResize;
            this.Topmost = false;
            ApplicationData.Instance.FullScreen = false;
        }

        /// <summary>
        /// Called when textbox got focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Three-state setting. False never shows the keyboard, null follows the global virtual
            // keyboard setting, and true forces it on even when the global setting is off.
            var settings = TextBoxBehavior.GetForceVirtualKeyboard(sender as DependencyObject);

            // disable virtual keyboard
            if (settings == false)
            {
                return;
            }
            else if (settings == null && !ApplicationData.Instance.IsVirtualKeyboardEnabled)
            {
                // if default virtual keyboard is disable
                // return here but only if settings is null.
                return;
            }

            // No automatic keyboard while either dialog is open or while the keyboard is already
            // shown.
            if (IsDialogVisible || IsKeyboardVisible || IsTopDialogVisible)
            {
                return;
            }

            var payload = new KeyboardVisibilityPayload()
            {
                Force = settings ?? false
            };

            if (sender is TextBox)
            {
                if ((sender as TextBox).IsReadOnly)
                {
                    return;
                }

                payload.IsUpperCase = (sender as TextBox).CharacterCasing == CharacterCasing.Upper;
                // The keyboard's Shift state selects the numeric layout; OnShiftPressed stores the
                // same flag as the login-screen numeric preference.
                payload.IsShiftPressed = TextBoxBehavior.GetShowNumericKeyboard(sender as TextBox);
            }
            else if (this.mainFrame.Content is BrinevexPage brinevexPage)
            {
                payload.IsShiftPressed = brinevexPage.ShowNumericKeyboard ?? false;
            }

            OnShowKeyboard(payload);
        }

        /// <summary>
        /// Called when keyboard should be displayed
        /// </summary>
        /// <param name="isVisible"></param>
        private void OnShowKeyboard(KeyboardVisibilityPayload payload)
        {
            if (payload.Force == false && !ApplicationData.Instance.IsVirtualKeyboardEnabled)
            {
                // Virtual keyboard is disabled and keyboard visibility is not forced.
                return;
            }

            // The settings below are applied only when visibility actually changes. If the
            // keyboard is already in the requested state, the payload can only turn Shift on,
            // never off.
            if (this.IsKeyboardVisible != payload.IsVisible)
            {
                // The setter queues the slide animation at Loaded priority. The keyboard settings
                // below are therefore in place before the animation starts.
                this.IsKeyboardVisible = payload.IsVisible;

                this.keyboard.CanUserClose = payload.CanClose;

                // Upper-case fields lock Caps Lock on and stop the user from changing case.
                this.keyboard.IsCapsLockPressed = this.keyboard.IsCapsLockLocked = payload.IsUpperCase;
                this.keyboard.CanUserChangeCase = !payload.IsShiftPressed && !payload.IsUpperCase;
                this.keyboard.IsShiftPressed = payload.IsShiftPressed;

                if (payload.KeyboardOffset != null)
                {
                    this.keyboardOpenMargin.Left = payload.KeyboardOffset.Value;
                    this.keyboardClosedMargin.Left = payload.KeyboardOffset.Value;
                }
            }
            else
            {
                if (payload.IsShiftPressed)
                {
                    this.keyboard.IsShiftPressed = true;
                }
            }
        }

        /// <summary>
        /// Called when toggle keyboard is triggered from virtual keyoard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnToggleKeyboard(object sender, RoutedEventArgs e)
        {
            IsKeyboardVisible = !IsKeyboardVisible;
        }

        /// <summary>
        /// Shift button has been pressed.
        /// </summary>
        private void OnShiftPressed(object sender, RoutedEventArgs e)
        {
            // On the authentication page, the Shift state is saved as the numeric login keyboard
            // preference. Settings are written only when the value changes, not on every press.
            if ((mainFrame.Content as BrinevexPage)?.IsAuthenticationPage == true)
            {
                if(ApplicationData.Instance.UseNumericKeyboardInLoginScreen != this.keyboard.IsShiftPressed)
                {
                    ApplicationData.Instance.UseNumericKeyboardInLoginScreen = keyboard.IsShiftPressed;
                    ApplicationData.Instance.Save();
                }
            }
        }

        /// <summary>
        /// Toggles virtual keyboard visibility.
        /// </summary>
        private void ToggleKeyboard()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // IsKeyboardVisible is read when the queued call runs, not when it is queued.
                // After several quick toggles, every queued call animates toward the final state.
                keyboard.BeginAnimation(FrameworkElement.MarginProperty, IsKeyboardVisible ? ShowKeyboardAnimation : HideKeyboardAnimation);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Called when hide keyboard animation is completed.
        /// </summary>
        private void OnHideKeyboardAnimationCompleted(object sender, EventArgs e)
        {
            // Clears keyboard state only after the keyboard has slid out of view, so the reset is
            // not visible.
            this.keyboard.Reset();
        }

        /// <summary>
        /// Sets appropriate backdrop visibility.
        /// </summary>
        private void SetBackdropVisibility()
        {
            this.IsBackdropVisible = this.IsDialogVisible || this.IsTopDialogVisible;
        }

        /// <summary>
        /// Notifies property changed event.
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called when closing is triggerer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClose(object sender, ExecutedRoutedEventArgs e)
        {
            // The Exit handler is attached before Shutdown so that it runs during shutdown. It
            // starts a new instance of this executable with the "restart" argument.
            if ("Application.Restart".Equals(e.Parameter))
            {
                // Execute restart tasks.
                Application.Current.Exit += (s, ea) =>
                {
                    System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, "restart");
                };

                Application.Current.Shutdown();
            }
            else
            {
                logger.Debug("Closing main application window. Check for shutdown dialog, if any.");

                // Attempt to open shut down dialog if plugin is registered.
                var dialogService = BrinevexContainer.Resolve<IDialogService>();

                // This handler never calls Close. Without a dialog service, nothing happens and
                // the window stays open.
                if (dialogService != null)
                {
                    logger.Debug("Dialog service registered. Display shut down dialog.");
                    dialogService.ShowDialog(new ShutDownDialog());
                }
            }
        }

        /// <summary>
        /// Called when notification item has been closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNotificationItemClosed(object sender, RoutedEventArgs e)
        {
            this.viewModel.Notifications.Remove((e.OriginalSource as Wpf.Toolkit.Controls.NotificationItem).Content as Notification);
        }

        /// <summary>
        /// Called when backrop is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackdropMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Together with OnBackdropMouseUp, a standard dialog closes only when both press and
            // release land on the backdrop. A drag that starts inside the dialog and ends on the
            // backdrop does not close it.
            this.isMouseDownOnBackdrop = true;
        }

        /// <summary>
        /// Called when backdrop is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackdropMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only trigger close if there was a mouse down on the backdrop too.
            if (this.DialogContent != null && isMouseDownOnBackdrop)
            {
                // Standard dialogs close only when AllowBackdrop is set. A top dialog closes on
                // any release over the backdrop, without checking the press or AllowBackdrop.
                if (this.DialogContent is IModalDialog dialog && dialog.AllowBackdrop)
                {
                    dialog.Close();
                }
            }
            else if (this.IsTopDialogVisible)
            {
                this.TopDialog.Close();
            }

            // Reset on every release, so an earlier press cannot count toward a later click.
            this.isMouseDownOnBackdrop = false;
        }

        /// <summary>
        /// Called when busy state is changed.
        /// </summary>
        /// <param name="obj"></param>
        private void OnIsBusyChanged(BusyPayload payload)
        {
            bool isBusy = payload?.IsBusy ?? false;

            // The page cannot be used while busy. Null payloads re-enable it.
            this.mainFrame.IsEnabled = !isBusy;

            if (isBusy)
            {
                BusyIndicatorMessage = payload.Message;
                BusyIndicatorIcon = payload.Icon;

                // Determine what busy indicator will be used.
                if (payload.ReportsProgress)
                {
                    // ReportsProgress is taken to mean the payload is a BusyProgressPayload. Any
                    // other type makes this cast throw.
                    BusyIndicatorContent = new BusyProgressControl()
                    {
                        ProgressMaximum = ((BusyProgressPayload)payload).ProgressMaximum,
                        CancelCommand = payload.CancelCommand
                    };
                }
                else
                {
                    BusyIndicatorContent = new LoadingIndicator
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 20, 0, 20)
                    };
                }
            }
            else
            {
                BusyIndicatorContent = null;
            }

            // Set last, so the message, icon and indicator are already in place when the indicator
            // becomes visible.
            this.IsBusy = isBusy;
        }

        /// <summary>
        /// Called when progress has changed.
        /// </summary>
        /// <param name="payload"></param>
        private void OnBusyProgressChanged(BusyProgressPayload payload)
        {
            // Progress updates are ignored unless the progress control is the current indicator.
            if (this.BusyIndicatorContent != null && this.BusyIndicatorContent is BusyProgressControl)
            {
                (this.BusyIndicatorContent as BusyProgressControl).ProgressValue = payload.ProgressValue;
            }
        }

        /// <summary>
        /// Called when bootstrap is completed.
        /// </summary>
        /// <param name="payload"></param>
        private void OnBootstrapCompleted(BootstrapEventPayload payload)
        {
            // Attach events for guided tours.
            AttachGuidedTourEvents();

            // Each provider's title is added after a space. For example, providers "Store 1" and
            // "Till 2" give "Brinevex Store 1 Till 2". With no providers, the title from XAML
            // stays.
            var appTitleProviders = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IAppTitleProvider>();

            if (appTitleProviders.Any())
            {
                var builder = new System.Text.StringBuilder("Brinevex");

                foreach (var provider in appTitleProviders)
                {
                    builder.Append(" " + provider.Title);
                }

                this.Title = builder.ToString();
            }

            // Get initial list of announcements.
            OnAnnouncement(null);
        }

        /// <summary>
        /// Attaches guided tour events.
        /// </summary>
        private void AttachGuidedTourEvents()
        {
            EventManager.RegisterClassHandler(typeof(Wpf.Toolkit.Controls.GuidedTour), Wpf.Toolkit.Controls.GuidedTour.BeginEvent, new RoutedEventHandler(OnGuideBegin));
            EventManager.RegisterClassHandler(typeof(Wpf.Toolkit.Controls.GuidedTour), Wpf.Toolkit.Controls.GuidedTour.ClosedEvent, new RoutedEventHandler(OnGuideClosed));
        }

        /// <summary>
        /// Called when guide starts.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGuideBegin(object sender, RoutedEventArgs e)
        {
            (e.Source as Wpf.Toolkit.Controls.GuidedTour).Scale = Convert.ToDouble(ApplicationData.Instance.Scale);

            // Session flags are keyed by the tour's Context: true while the tour runs, false after
            // it closes. Tours with an empty Context set no flag.
            if (!string.IsNullOrEmpty((e.Source as Wpf.Toolkit.Controls.GuidedTour).Context))
            {
                Core.Session.Set((e.Source as Wpf.Toolkit.Controls.GuidedTour).Context, true);
            }
        }

        /// <summary>
        /// Called when guide is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGuideClosed(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty((e.Source as Wpf.Toolkit.Controls.GuidedTour).Context))
            {
                Core.Session.Set((e.Source as Wpf.Toolkit.Controls.GuidedTour).Context, false);
            }
        }


        /// <summary>
        /// Called when app settings has been changed.
        /// </summary>
        private void OnSettingsChanged(SettingsChangedPayload obj)
        {
            // Scale is refreshed only when no restart is required. Flow direction is always
            // applied again.
            if (!obj.IsRestartRequired)
            {
                OnPropertyChanged(nameof(Scale));
            }

            this.FlowDirection = ApplicationData.Instance.FlowDirection;
        }

        /// <summary>
        /// Called when announcements are retrieved.
        /// </summary>
        /// <param name="payload"></param>
        private void OnAnnouncement(AnnouncementEventPayload payload)
        {
            // A null payload or null announcement replaces the whole list with a fresh read from
            // every provider. Any other payload is appended, with no check for duplicates.
            if (payload?.Announcement == null)
            {
                Announcements.Clear();

                this.AnnouncementsProviders.ForEach(provider =>
                {
                    foreach (var item in provider.GetAnnouncements())
                    {
                        Announcements.Add(item);
                    }
                });
            }
            else
            {
                Announcements.Add(payload.Announcement);
            }
        }

        /// <summary>
        /// Called when anounces close is clicked.
        /// </summary>
        private void OnCloseAnnouncement(object sender, ExecutedRoutedEventArgs e)
        {
            // Only Announcement parameters are handled. The flag is cleared before the item leaves
            // the list.
            if (e.Parameter is Announcement announcement)
            {
                announcement.IsVisible = false;
                Announcements.Remove(announcement);
            }
        }

        /// <summary>
        /// Called when state is changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStateChanged(EventArgs e)
        {
            // When full-screen mode is on, every later maximize that does not come from
            // ShowFullScreen itself applies the borderless full-screen setup again.
            if (WindowState == WindowState.Maximized && ApplicationData.Instance.FullScreen && !_inStateChange)
            {
                ShowFullScreen();
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// Called when key is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.OemPlus:
                        // Each key press changes the zoom by 0.1. The limit is checked before
                        // adding, so starting at 1.0 the steps end at 1.5. A value such as 1.45
                        // loaded from settings can still reach 1.55.
                        if (this.Scale < 1.5m)
                        {
                            Scale += 0.1m;
                        }
                        break;
                    case Key.OemMinus:
                        if (this.Scale > 0.5m)
                        {
                            Scale -= 0.1m;
                        }
                        break;
                    // Ctrl+0 on either the main keys or the number pad resets zoom to 100%.
                    case Key.NumPad0:
                    case Key.D0:
                        Scale = 1.0m;
                        break;
                }
            }

            // Zoom keys are not marked handled and still pass to the base handler.
            base.OnKeyDown(e);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets a value indicating whether keyboard is visible.
        /// </summary>
        public bool IsKeyboardVisible
        {
            get
            {
                return _isKeyboardVisible;
            }

            set
            {
                // Only a real change raises the event and starts an animation, so setting the same
                // value twice animates nothing.
                if (_isKeyboardVisible != value)
                {
                    _isKeyboardVisible = value;

                    OnPropertyChanged(nameof(IsKeyboardVisible));

                    ToggleKeyboard();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the dialog is visible.
        /// </summary>
        public bool IsDialogVisible
        {
            get
            {
                return _isDialogVisible;
            }
            set
            {
                _isDialogVisible = value;

                SetBackdropVisibility();

                OnPropertyChanged(nameof(IsDialogVisible));
            }
        }

        /// <summary>
        /// Gets or sets currently displayed dialog content.
        /// </summary>
        public object DialogContent
        {
            get
            {
                return _dialogContent;
            }
            set
            {
                _dialogContent = value;
                OnPropertyChanged(nameof(DialogContent));

                // Showing or clearing content also shows or hides the dialog and the backdrop.
                IsDialogVisible = value != null;
            }
        }

        /// <summary>
        /// Gets or sets whether the top dialog is visible.
        /// </summary>
        public bool IsTopDialogVisible
        {
            get
            {
                return _isTopDialogVisible;
            }
            set
            {
                _isTopDialogVisible = value;

                SetBackdropVisibility();

                OnPropertyChanged(nameof(IsTopDialogVisible));
            }
        }

        /// <summary>
        /// Gets or sets top dialog content.
        /// </summary>
        public IModalDialog TopDialog
        {
            get
            {
                return _topDialog;
            }
            set
            {
                _topDialog = value;
                OnPropertyChanged(nameof(TopDialog));
            }
        }

        /// <summary>
        /// Gets or sets whether the backdrop is visible.
        /// </summary>
        public bool IsBackdropVisible
        {
            get
            {
                return _isBackdropVisible;
            }
            set
            {
                _isBackdropVisible = value;
                OnPropertyChanged(nameof(IsBackdropVisible));
            }
        }

        /// <summary>
        /// Gets or sets busy indicator content.
        /// </summary>
        public object BusyIndicatorContent
        {
            get
            {
                return _busyIndicatorContent;
            }
            set
            {
                _busyIndicatorContent = value;

                // The backdrop is also written by SetBackdropVisibility from the dialog flags.
                // Whichever setter runs last decides whether it shows.
                this.IsBackdropVisible = value != null;

                OnPropertyChanged(nameof(BusyIndicatorContent));
            }
        }

        /// <summary>
        /// Gets or sets whether the busy indicator is visible
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Gets or sets currently displayed busy indicator message.
        /// </summary>
        public String BusyIndicatorMessage
        {
            get
            {
                return _busyIndicatorMessage;
            }
            set
            {
                // The event is raised only when the message actually changes.
                if (value != _busyIndicatorMessage)
                {
                    _busyIndicatorMessage = value;
                    OnPropertyChanged(nameof(BusyIndicatorMessage));
                }
            }
        }

        /// <summary>
        /// Gets or sets currently displayed busy indicator icon.
        /// </summary>
        public object BusyIndicatorIcon
        {
            get
            {
                return _busyIndicatorIcon;
            }
            set
            {
                _busyIndicatorIcon = value;
                OnPropertyChanged(nameof(BusyIndicatorIcon));
            }
        }

        /// <summary>
        /// Bound to the root grid's ScaleTransform and stored in application settings. Limits are
        /// applied only by the zoom keys, not by this setter.
        /// </summary>
        public decimal Scale
        {
            get
            {
                return ApplicationData.Instance.Scale;
            }
            set
            {
                ApplicationData.Instance.Scale = value;

                OnPropertyChanged(nameof(Scale));
            }
        }

        #endregion
    }
}
