using Brinevex.Pos.Common.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Content shown modally by the main window: ShowDialog returns when the dialog is closed,
    /// and setting DialogResult closes it.
    /// </summary>
    public abstract class ModalDialog : UserControl, IModalDialog
    {
        private DispatcherFrame frame;
        private bool? dialogResult;

        public abstract bool AllowBackdrop { get; }

        /// <summary>
        /// When true, the first focusable element gets the focus once the dialog is shown.
        /// </summary>
        public virtual bool AutoFocusFirstElement => true;

        /// <summary>
        /// When true, the element that had the focus before the dialog gets it back on closing.
        /// </summary>
        public bool RestoreFocus { get; set; } = true;

        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public bool? ShowDialog()
        {
            var focused = Keyboard.FocusedElement;

            frame = new DispatcherFrame();
            OnShown();
            Dispatcher.PushFrame(frame);
            OnClosed();

            if (RestoreFocus)
            {
                focused?.Focus();
            }

            return dialogResult;
        }

        public void Close()
        {
            if (frame != null)
            {
                frame.Continue = false;
                frame = null;
            }
        }

        protected virtual void OnShown()
        {
            if (AutoFocusFirstElement)
            {
                FocusContent();
            }
        }

        /// <summary>
        /// Runs once the dialog is closed, however it was closed, before ShowDialog returns.
        /// </summary>
        protected virtual void OnClosed()
        {
        }

        protected virtual void FocusContent()
        {
            Dispatcher.BeginInvoke(new Action(() => MoveFocus(new TraversalRequest(FocusNavigationDirection.First))), DispatcherPriority.Loaded);
        }

        protected void Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
