using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal class StandardKey : VirtualKey
	{
		private string _displayKey;        

		public StandardKey()
		{
			EventManager.RegisterClassHandler(typeof(VirtualKeyboard), VirtualKeyboard.ShiftPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
			// Caps lock shares the shift handler, so either state gives uppercase.
			EventManager.RegisterClassHandler(typeof(VirtualKeyboard), VirtualKeyboard.CapsLockPressedEvent, new RoutedEventHandler(this.OnShiftPressed));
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
