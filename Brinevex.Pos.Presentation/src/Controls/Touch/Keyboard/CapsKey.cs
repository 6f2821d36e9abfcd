/*
 * Keeps IsLocked in step with the enclosing VirtualKeyboard's IsCapsLockLocked by listening for
 * the keyboard's CapsLockPressed routed event. The constructor marks the key as the CapsLock
 * special key. Loaded finds the keyboard and subscribes, and Unloaded unsubscribes and drops the
 * reference.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	/// <summary>
	/// Caps-lock key whose IsLocked mirrors the keyboard's locked caps state.
	/// </summary>
	internal class CapsKey : VirtualKey
	{
		public static readonly DependencyProperty IsLockedProperty;

		static CapsKey()
		{
			IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(CapsKey), null);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(CapsKey), new FrameworkPropertyMetadata(typeof(CapsKey)));
		}

		public CapsKey()
		{
			this.SpecialKey = Keyboard.SpecialKey.CapsLock;

			// The handler is attached to the enclosing VirtualKeyboard while loaded, and the
			// sender is always cast to one.
			this.Loaded += this.OnLoaded;
			this.Unloaded += this.OnUnloaded;
		}

		private VirtualKeyboard keyboard;

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Detaching first means a second Loaded without an Unloaded in between does not leave
			// a duplicate handler on the keyboard.
			this.OnUnloaded(sender, e);
			this.keyboard = this.FindKeyboard();
			if (this.keyboard != null)
			{
				this.keyboard.AddHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnCapsLockPressed));
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.keyboard != null)
			{
				// A fresh delegate to the same instance method compares equal, so this removes the
				// handler added in OnLoaded.
				this.keyboard.RemoveHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnCapsLockPressed));
				this.keyboard = null;
			}
		}

		private void OnCapsLockPressed(object sender, RoutedEventArgs e)
		{
			this.IsLocked = ((VirtualKeyboard)sender).IsCapsLockLocked;
		}

		public bool IsLocked
		{
			get
			{
				return (bool)GetValue(IsLockedProperty);
			}
			set
			{
				SetValue(IsLockedProperty, value);
			}
		}
	}
}
