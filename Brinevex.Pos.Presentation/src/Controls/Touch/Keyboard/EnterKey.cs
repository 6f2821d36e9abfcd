/*
 * Virtual key marked as the Enter special key and styled by a default style keyed to its own type.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal class EnterKey : VirtualKey
	{
		static EnterKey()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EnterKey), new FrameworkPropertyMetadata(typeof(EnterKey)));
		}

		public EnterKey(string content)
			: base(content)
		{
			SpecialKey = Keyboard.SpecialKey.Enter;
		}
	}
}
