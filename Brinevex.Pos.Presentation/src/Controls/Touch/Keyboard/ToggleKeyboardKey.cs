/*
 * Virtual key with no content whose only change from its base is a default style keyed to its
 * type.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal class ToggleKeyboardKey : VirtualKey
	{
		static ToggleKeyboardKey()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleKeyboardKey), new FrameworkPropertyMetadata(typeof(ToggleKeyboardKey)));
		}

		public ToggleKeyboardKey()
		{ }
	}
}
