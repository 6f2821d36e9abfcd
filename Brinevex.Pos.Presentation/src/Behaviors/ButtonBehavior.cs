/*
 * Adds two attached properties to buttons: SecurityKey, which lets a user edit the security level
 * stored for that key, and OpenUrl, which starts a process from a string when the button is
 * clicked. Setting SecurityKey hooks PreviewMouseUp, Loaded and Unloaded handlers. Unloaded
 * detaches the mouse handler and itself, and Loaded attaches them again, so the editing survives
 * the button leaving and re-entering the tree. The edit only starts when Ctrl and Shift are held
 * as the mouse is released. Any exception while it runs is logged and published as a system
 * notification.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Adds security level editing and url opening to buttons.
    /// </summary>
    public class ButtonBehavior
    {
        /// <summary>
        /// The logger is keyed by the declaring type, found through reflection.
        /// </summary>
        static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Defaults to null, so a button without a key takes no part in level editing; every change
        /// runs OnSecurityKeyChanged.
        /// </summary>
        public static readonly DependencyProperty SecurityKeyProperty =
           DependencyProperty.RegisterAttached("SecurityKey", typeof(string), typeof(ButtonBehavior),
           new UIPropertyMetadata(null, OnSecurityKeyChanged));

        public static readonly DependencyProperty OpenUrlProperty =
          DependencyProperty.RegisterAttached("OpenUrl", typeof(string), typeof(ButtonBehavior),
          new UIPropertyMetadata(null, OnOpenUrlChanged));

        public static string GetSecurityKey(Button button)
        {
            return (string)button.GetValue(SecurityKeyProperty);
        }

        public static void SetSecurityKey(Button button, string value)
        {
            button.SetValue(SecurityKeyProperty, value);
        }

        /// <summary>
        /// Runs on every change, including a change back to null; the handlers stay attached in
        /// that case, and OnPreviewMouseUp does nothing for a null key.
        /// </summary>
        private static void OnSecurityKeyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Button button = (Button)depObj;

            // Both handlers are removed on Unloaded and are added again on Loaded; each is
            // removed before it is added so it is attached only once.
            button.PreviewMouseUp -= OnPreviewMouseUp;
            button.PreviewMouseUp += OnPreviewMouseUp;

            button.Unloaded -= OnButtonUnloaded;
            button.Unloaded += OnButtonUnloaded;

            // Loaded is never removed by OnButtonUnloaded, so it stays subscribed and can restore
            // the other two handlers later.
            button.Loaded -= OnButtonLoaded;
            button.Loaded += OnButtonLoaded;
        }

        private static void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            button.PreviewMouseUp -= OnPreviewMouseUp;
            button.PreviewMouseUp += OnPreviewMouseUp;
            button.Unloaded -= OnButtonUnloaded;
            button.Unloaded += OnButtonUnloaded;
        }

        private static void OnButtonUnloaded(object sender, RoutedEventArgs e)
        {
            ((Button)sender).PreviewMouseUp -= OnPreviewMouseUp;
            ((Button)sender).Unloaded -= OnButtonUnloaded;
        }

        /// <summary>
        /// Uses the preview (tunnelling) event, so it runs before handlers on the bubbling mouse-up
        /// route.
        /// </summary>
        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The key is read at release time, so a key changed after wiring is picked up here.
            string securityKey = GetSecurityKey(sender as Button);

            if (securityKey != null)
            {
                try
                {
                    if (IsControlShiftPressed())
                    {
                        // Marked handled before authorization, so the gesture is consumed even
                        // when access is then denied.
                        e.Handled = true;

                        // Checks the session's current user against this particular key.
                        if (Singleton<UserFacade>.Instance.IsAuthorized(Session.Get<User>(), securityKey))
                        {
                            var numericKeyboard = BrinevexContainer.GetInstance<INumericKeyboard>();
                            numericKeyboard.Title = TranslationService.GetTranslation("Security.Level");
                            numericKeyboard.Subtitle = TranslationService.GetTranslation("Security.Level.Change");
                            // The stored level is an integer shown as a decimal on the keyboard.
                            numericKeyboard.Value = (decimal)Singleton<UserFacade>.Instance.GetSecurityLevel(securityKey);

                            // Each ValueChanged raised while the dialog is open is saved at once.
                            // The explicit decimal-to-int cast drops the fraction toward zero, so
                            // 3.7 is stored as 3.
                            EventHandler<NumericKeyboardEventArgs> valueChanged = (s, ea) =>
                            {
                                Singleton<UserFacade>.Instance.SetSecurityLevel(new SecurityKey(securityKey, (int)ea.Value));
                            };

                            numericKeyboard.ValueChanged += valueChanged;

                            BrinevexContainer.Resolve<IDialogService>().ShowDialog(numericKeyboard);

                            // Removed once ShowDialog returns, so later changes on this keyboard
                            // instance no longer write to this key.
                            numericKeyboard.ValueChanged -= valueChanged;
                        }
                        else
                        {
                            NotifyAccessDenied();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.System));
                }
            }
        }

        /// <summary>
        /// Either Ctrl key together with either Shift key counts; the state is read when the mouse
        /// is released.
        /// </summary>
        private static bool IsControlShiftPressed()
        {
            return (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
        }

        /// <summary>
        /// Shows a warning dialog with only an OK button.
        /// </summary>
        private static void NotifyAccessDenied()
        {
            BrinevexContainer.Resolve<IDialogService>().ShowDialog(
                TranslationService.GetTranslation("Security.Level.Change.AccessDenied"),
                TranslationService.GetTranslation("Security.AccessDenied"),
                MessageBoxButton.OK,
                DialogType.Warning);
        }

        /// <summary>
        /// A non-empty value subscribes the click handler; null or empty unsubscribes it.
        /// </summary>
        private static void OnOpenUrlChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Button button = (Button)depObj;

            if (!String.IsNullOrEmpty((string)e.NewValue))
            {
                button.Click += OnOpenUrlClicked;
            }
            else
            {
                button.Click -= OnOpenUrlClicked;
            }
        }

        private static void OnOpenUrlClicked(object sender, RoutedEventArgs e)
        {
            // Passes the OpenUrl value as it stands at click time to Process.Start.
            Process.Start(GetOpenUrl(sender as Button));
        }

        public static string GetOpenUrl(Button button)
        {
            return (string)button.GetValue(OpenUrlProperty);
        }

        public static void SetOpenUrl(Button button, string value)
        {
            button.SetValue(OpenUrlProperty, value);
        }
    }
}
