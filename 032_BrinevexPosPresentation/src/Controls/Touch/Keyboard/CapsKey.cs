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

			// The class handler fires for caps-lock events from any VirtualKeyboard, and the
			// sender is always cast to one.
			EventManager.RegisterClassHandler(typeof(VirtualKeyboard), VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnCapsLockPressed));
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
