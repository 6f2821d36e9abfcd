using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// Base of the screens' view models: busy state, notifications and dialogs through the
    /// application's event aggregator and dialog service, and disposal through OnDisposing.
    /// </summary>
    public abstract class ViewModelBase : PropertyChangedNotifier, IDisposable
    {
        private static bool? isInDesignMode;
        private bool _isBusy;

        /// <summary>
        /// True while the view model is created by a designer; read once and kept.
        /// </summary>
        public static bool IsInDesignMode => isInDesignMode ??= ReadDesignMode();

        /// <summary>
        /// Kept out of the getter, so that the getter names no WPF type: only this read needs WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadDesignMode() => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Publishes a <see cref="RestartRequiredEvent"/>.
        /// </summary>
        public static void OnRestartRequired(bool isRestartRequired, string message = null)
        {
            EventAggregator.Instance.GetEvent<RestartRequiredEvent>().Publish(new RestartRequiredPayload(isRestartRequired, message));
        }

        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Symbol of the current culture's currency.
        /// </summary>
        public string CurrencySymbol => CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;

        /// <summary>
        /// The application's UI dispatcher, for work started on other threads.
        /// </summary>
        protected Dispatcher Dispatcher => Application.Current.Dispatcher;

        private static IDialogService DialogService => BrinevexContainer.Resolve<IDialogService>();

        public void ShowNotification(string message, NotificationMessageType type = NotificationMessageType.Info)
        {
            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(message, type));
        }

        public bool? ShowDialog(string message, string title) => DialogService.ShowDialog(message, title);

        public bool? ShowDialog(string message, string title, DialogType type) => DialogService.ShowDialog(message, title, MessageBoxButton.OK, type);

        public bool? ShowDialog(string message, string title, MessageBoxButton buttons, DialogType type) => DialogService.ShowDialog(message, title, buttons, type);

        public bool? ShowDialog(IModalDialog dialog) => DialogService.ShowDialog(dialog);

        public void Dispose()
        {
            OnDisposing();
        }

        /// <summary>
        /// Releases what the view model holds, such as event subscriptions.
        /// </summary>
        protected virtual void OnDisposing()
        {
        }
    }
}
