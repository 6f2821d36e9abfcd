/*
 * Abstract base for the main order page. Outside the designer, construction loads two click sounds
 * into static players shared by every page. On load it reloads the current order, binds function
 * keys and Ctrl+key payment shortcuts to MainViewModel commands, subscribes to OrderChangedEvent,
 * and binds Delete. Unload removes the subscription. Derived pages supply first/last item
 * selection and search-box focus, which the key handling and delete logic call.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.Presentation.Views.Partials;
using Brinevex.Pos.Presentation.Views.Transfer;
using Brinevex.Pos.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using WpfControls = System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views
{
    public abstract class PosPageBase : BrinevexPage
    {
        /// <summary>
        /// Static, so the players are created once and reused by every page; each stays null when
        /// its file is missing, and playing it is then a no-op.
        /// </summary>
        private static System.Media.SoundPlayer soundPlayer;
        private static System.Media.SoundPlayer navigationSoundPlayer;

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PosPageBase()
        {
            // The designer skips this, and sounds are loaded only while the PlaySound setting is
            // on.
            if (!DesignerProperties.GetIsInDesignMode(this) && ApplicationData.Instance.PlaySound)
            {
                LoadSound();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Escape clears the selection and refocuses search but is not marked handled,
                    // so it still reaches the base handling.
                    this.ViewModel.SelectedItem = null;
                    this.FocusSearchBox();

                    break;
                case Key.Next:// Page down selects last item in order
                    // Handled and returned, so the base class never sees page up or page down.
                    this.SelectLastItem();

                    e.Handled = true;
                    return;
                case Key.Prior:// Page up selects first item in order
                    this.SelectFirstItem();

                    e.Handled = true;
                    return;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// The main view requested again, after its order was loaded anew (a new order, a reload),
        /// shows that order.
        /// </summary>
        public override void Activate()
        {
            this.ViewModel.ReloadCurrentOrder();
        }

        protected abstract void SelectLastItem();
        protected abstract void SelectFirstItem();

        /// <summary>
        /// A direct cast, so it throws if DataContext is not a MainViewModel.
        /// </summary>
        protected MainViewModel ViewModel => (MainViewModel)this.DataContext;

        protected override void OnPageLoaded()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.ViewModel.ReloadCurrentOrder();

                this.InputBindings.Add(new KeyBinding(this.ViewModel.SetDiscount, Key.F2, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.SearchProducts, Key.F3, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.ChangeQuantity, Key.F4, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.Transfer, Key.F7, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.NewOrder, Key.F8, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.CreateOrderCommand, Key.F9, ModifierKeys.None));
                this.InputBindings.Add(new KeyBinding(this.ViewModel.PaymentCommand, Key.F10, ModifierKeys.None));
                // The same payment command as F10, but F12 passes DefaultPaymentType as its
                // parameter.
                this.InputBindings.Add(new KeyBinding(this.ViewModel.PaymentCommand, Key.F12, ModifierKeys.None) { CommandParameter = ViewModel.DefaultPaymentType });
                this.InputBindings.Add(new KeyBinding(this.ViewModel.ToggleSearchType, Key.T, ModifierKeys.Control));

                // Only payment types with a shortcut get a Ctrl binding.
                foreach (var item in this.ViewModel.PaymentTypes.Where(x => !string.IsNullOrEmpty(x.ShortcutKey)))
                {
                    AssignShortcutKey(item);
                }

                // Paired with the Unsubscribe in OnPageUnloaded.
                EventAggregator.Instance.GetEvent<OrderChangedEvent>().Subscribe(OnOrderChanged);

                BindCommands();
            }
        }

        private void AssignShortcutKey(PaymentType paymentType)
        {
            try
            {
                var key = Key.None;

                int value;
                // Digits map to the Dn key names: "3" becomes "D3", which is Key.D3, bound as
                // Ctrl+3. "12" becomes "D12", which fails to parse and leaves key at Key.None, so
                // nothing is bound.
                if (int.TryParse(paymentType.ShortcutKey, out value))
                {
                    // Other text is parsed as a key name, ignoring case: "f5" becomes Key.F5,
                    // bound as Ctrl+F5. Text that is not a key name returns without a binding.
                    Enum.TryParse($"D{paymentType.ShortcutKey}", true, out key);
                }
                else if (!Enum.TryParse(paymentType.ShortcutKey, true, out key))
                {
                    return;
                }

                if (key != Key.None)
                {
                    this.InputBindings.Add(new KeyBinding(this.ViewModel.QuickPaymentCommand, key, ModifierKeys.Control) { CommandParameter = paymentType });
                }
            }
            catch (Exception e)
            {
                // A failure is logged and does not stop the remaining payment types from getting
                // their shortcuts.
                logger.Error(e);
            }
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            EventAggregator.Instance.GetEvent<OrderChangedEvent>().Unsubscribe(OnOrderChanged);
        }

        private void OnOrderChanged(OrderChangedPayload e)
        {
            // Payloads without items play no sound.
            if (!e.HasItems)
            {
                return;
            }

            switch (e.Action)
            {
                case OrderChangeAction.Add:
                case OrderChangeAction.Replace:
                    // Needs both the global sound switch and the item-added option.
                    if (ApplicationData.Instance.PlaySound && ApplicationData.Instance.SoundOptions.PlayItemAddedSound)
                    {
                        this.PlaySound();
                    }

                    break;
            }
        }

        private void BindCommands()
        {
            // Delete order item command
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, new CanExecuteRoutedEventHandler((sender, e) =>
            {
                // Delete is enabled only with a selected item, so OnDelete can read SelectedItem
                // without a null check.
                e.CanExecute = this.ViewModel.SelectedItem != null;
            })));
        }

        private void LoadSound()
        {
            if (soundPlayer == null)
            {
                // The click sound comes from the application's own Media folder.
                var path = Path.Combine(ApplicationData.Instance.RootDirectory, "Media/click.wav");

                if (File.Exists(path))
                {
                    soundPlayer = new System.Media.SoundPlayer(path);
                    soundPlayer.LoadAsync();
                }
            }

            if (navigationSoundPlayer == null)
            {
                // The navigation sound prefers the Windows navigation sound and falls back to the
                // same click file.
                var navigationSoundPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media", "Windows Navigation Start.wav");

                if (!File.Exists(navigationSoundPath))
                {
                    navigationSoundPath = Path.Combine(ApplicationData.Instance.RootDirectory, "Media/click.wav");
                }

                if (File.Exists(navigationSoundPath))
                {
                    navigationSoundPlayer = new System.Media.SoundPlayer(navigationSoundPath);
                    navigationSoundPlayer.LoadAsync();
                }
            }
        }

        protected virtual void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // Delete on a canceled item undoes the void and refocuses search; on any other item it
            // deletes the selected item.
            if (this.ViewModel.SelectedItem.IsCanceled)
            {
                this.ViewModel.UndoVoid();
                this.FocusSearchBox();
            }
            else
            {
                this.ViewModel.OnDeleteSelectedItem();
            }
        }

        protected abstract void FocusSearchBox();

        protected virtual void PlaySound()
        {
            soundPlayer?.Play();
        }

        protected virtual void PlayNavigationSound()
        {
            navigationSoundPlayer?.Play();
        }

        protected virtual void OnSplitterDragCompleted(object sender, WpfControls.Primitives.DragCompletedEventArgs e)
        {
            // M11 is the horizontal device scale, for example 1.5 at 144 DPI.
            var dpiScaling = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M11;

            // In a right-to-left layout, dragging the splitter to the right narrows the order
            // list, so the change is subtracted.
            this.ViewModel.OrderListWidth = ApplicationData.Instance.FlowDirection == FlowDirection.RightToLeft
                ? this.ViewModel.OrderListWidth - (e.HorizontalChange / dpiScaling)
                : this.ViewModel.OrderListWidth + e.HorizontalChange;
        }
    }
}
