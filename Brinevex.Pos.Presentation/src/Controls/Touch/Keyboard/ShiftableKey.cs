/*
 * Key that shows one of two strings and relabels itself when the keyboard around it signals shift
 * or caps lock. On load it finds that keyboard through its parents and subscribes to the
 * keyboard's routed shift and caps lock events. On unload it detaches them and forgets the
 * keyboard.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal class ShiftableKey : VirtualKey
	{
		/// <summary>
		/// Index 0 holds the normal label; index 1 holds the label shown while shift is pressed.
		/// </summary>
		private string[] _keyStrings = new string[2];
		private VirtualKeyboard _keyboard;


		public ShiftableKey(string displayKey, string alternateKey) : base(displayKey)
		{
			_keyStrings[0] = displayKey;
			_keyStrings[1] = alternateKey;

			this.Loaded += this.OnKeyLoaded;
			this.Unloaded += this.OnKeyUnloaded;
		}

		private void OnKeyLoaded(object sender, RoutedEventArgs e)
		{
			// Detaches from any keyboard found on an earlier load first, so a key loaded again
			// never holds the handlers twice.
			OnKeyUnloaded(sender, e);
			_keyboard = FindKeyboard();
			if (_keyboard != null)
			{
				_keyboard.AddHandler(VirtualKeyboard.ShiftPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
				_keyboard.AddHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnCapsLockPressed));
			}
		}

		private void OnKeyUnloaded(object sender, RoutedEventArgs e)
		{
			if (_keyboard == null)
				return;
			// Removing with a new delegate works because delegates to the same method on the same
			// instance compare equal.
			_keyboard.RemoveHandler(VirtualKeyboard.ShiftPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
			_keyboard.RemoveHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnCapsLockPressed));
			_keyboard = null;
		}

		public ShiftableKey(string displayKey, string alternateKey, int row, int column)
			: this(displayKey, alternateKey)
		{
			GridColumn = column;
			GridRow = row;
		}

		private void OnShiftPressed(object sender, RoutedEventArgs e)
		{
			this.Content = ((VirtualKeyboard)sender).IsShiftPressed ? _keyStrings[1] : _keyStrings[0];
		}

		private void OnCapsLockPressed(object sender, RoutedEventArgs e)
		{
			// Recases the content shown now rather than the stored strings; with IgnoreCapsLock
			// set it always lowercases. Content must be a string here.
			this.Content = !this.IgnoreCapsLock && (((VirtualKeyboard)sender).IsShiftPressed || ((VirtualKeyboard)sender).IsCapsLockPressed) ?
				((string)this.Content).ToUpper() :
				((string)this.Content).ToLower();
		}

		public bool IgnoreCapsLock { get; set; }
	}
}
