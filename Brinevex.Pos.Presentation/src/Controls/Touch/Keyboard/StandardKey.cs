/*
 * Sets a key's label from the enclosing VirtualKeyboard's shift and caps-lock state. Loaded finds
 * the keyboard and subscribes OnShiftPressed to both events, and Unloaded detaches both handlers
 * and drops the reference. OnShiftPressed rebuilds Content from _displayKey: uppercase while shift
 * or caps lock is pressed, lowercase otherwise.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal class StandardKey : VirtualKey
	{
		private string _displayKey;        
		private VirtualKeyboard _keyboard;

		public StandardKey()
		{
			Loaded += OnKeyLoaded;
			Unloaded += OnKeyUnloaded;
		}

		private void OnKeyLoaded(object sender, RoutedEventArgs e)
		{
			// Detaching first means a repeated Loaded cannot leave duplicate handlers on the
			// keyboard.
			OnKeyUnloaded(sender, e);
			_keyboard = FindKeyboard();
			if (_keyboard == null)
				return;
			_keyboard.AddHandler(VirtualKeyboard.ShiftPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
			// Caps lock shares the shift handler, so either state gives uppercase.
			_keyboard.AddHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
		}

		private void OnKeyUnloaded(object sender, RoutedEventArgs e)
		{
			if (_keyboard == null)
				return;
			_keyboard.RemoveHandler(VirtualKeyboard.ShiftPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
			_keyboard.RemoveHandler(VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
			_keyboard = null;
		}

		public StandardKey(string content)
			: this()
		{
			Content = content;
		}

		public StandardKey(string content, int row, int column)
			: this(content)
		{
			// Only this constructor sets _displayKey. Keys built otherwise keep their content
			// through shift and caps lock.
			_displayKey = content;
			GridColumn = column;
			GridRow = row;
		}

		private void OnShiftPressed(object sender, RoutedEventArgs e)
		{
			// With IgnoreCaps set or no _displayKey, Content is left unchanged. Example:
			// _displayKey "q" shows "Q" while shift or caps lock is pressed, and "q" once both are
			// released.
			if (!IgnoreCaps && !string.IsNullOrEmpty(_displayKey))
			{
				this.Content = 
					((VirtualKeyboard)sender).IsShiftPressed || ((VirtualKeyboard)sender).IsCapsLockPressed ? 
					_displayKey.ToUpper() : 
					_displayKey.ToLower();
			}
		}

		public bool IgnoreCaps { get; set; }
	}
}
