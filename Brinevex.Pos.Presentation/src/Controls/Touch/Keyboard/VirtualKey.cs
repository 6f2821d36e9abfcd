/*
 * Abstract base for touch keyboard keys: a repeat button that runs the shared KeyPressed routed
 * command on each click, with itself as the target. Because a repeat button keeps clicking while
 * held, handlers bound above the key receive each repeat as well. It carries dependency properties
 * for special-key kind, inverted background and indent. It places itself in a grid column through
 * the attached Grid.Column property and widens itself when it spans several columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
	internal abstract class VirtualKey : RepeatButton
	{
		private static readonly RoutedCommand _keyPressedCommand = new RoutedCommand("KeyPressed", typeof(VirtualKey));
		public static readonly DependencyProperty InvertBackgroundProperty;
		public static readonly DependencyProperty SpecialKeyProperty;
		private int _columnSpread = 1;
		public static readonly DependencyProperty IndentProperty;

		public static RoutedCommand KeyPressedCommand
		{
			get
			{
				return _keyPressedCommand;
			}
		}

		static VirtualKey()
		{
			// Registered with no metadata, so these properties default to false and to the default
			// SpecialKey value.
			InvertBackgroundProperty = DependencyProperty.Register("InvertBackground", typeof(bool), typeof(VirtualKey), null);
			SpecialKeyProperty = DependencyProperty.Register("SpecialKey", typeof(SpecialKey), typeof(VirtualKey), null);
			IndentProperty = DependencyProperty.Register("Indent", typeof(bool), typeof(VirtualKey), null);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualKey), new FrameworkPropertyMetadata(typeof(VirtualKey)));
		}

		public VirtualKey()
		{ }

		public VirtualKey(string content)
			: this()
		{
			Content = content;
		}

		public SpecialKey SpecialKey
		{
			get
			{
				return (SpecialKey)GetValue(SpecialKeyProperty);
			}
			set
			{
				SetValue(SpecialKeyProperty, value);
			}
		}

		public bool InvertBackground
		{
			get
			{
				return (bool)GetValue(InvertBackgroundProperty);
			}
			set
			{
				SetValue(InvertBackgroundProperty, value);
			}
		}

		public bool Indent
		{
			get
			{
				return (bool)GetValue(IndentProperty);
			}
			set
			{
				SetValue(IndentProperty, value);
			}
		}

		/// <summary>
		/// Plain stored value, unlike GridColumn, which reads and writes the attached Grid.Column
		/// property on this key.
		/// </summary>
		public int GridRow { get; set; }

		public int GridColumn
		{
			get
			{
				return (int)GetValue(Grid.ColumnProperty);
			}
			set
			{
				SetValue(Grid.ColumnProperty, value);
			}
		}

		/// <summary>
		/// Number of grid columns the key covers, one by default; OnApplyTemplate uses it to size
		/// the key.
		/// </summary>
		public int ColumnSpread
		{
			get
			{
				return _columnSpread;
			}
			set
			{
				_columnSpread = value;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (ColumnSpread > 1)
			{
				// Example: Width 40, margins 2 on each side, ColumnSpread 3 gives 40*3 + 3*2 =
				// 126. Then 126 + (2*3 - 2*2) = 128, so the width also covers the gaps between the
				// spanned columns.
				Width = (Width * ColumnSpread) + (ColumnSpread * Margin.Left);

				if (ColumnSpread > 1)
				{
					Width += (Margin.Right * ColumnSpread) - (Margin.Right  * 2);
				}
			}
		}

		protected override void OnClick()
		{
			base.OnClick();

			// Routes the command from this key up through its ancestors with a null parameter, so
			// a binding higher up sees this key as the command's source.
			KeyPressedCommand.Execute(null, this);
		}

		/// <summary>
		/// The keyboard that holds this key, found through its visual parents, or its logical ones
		/// where a parent is no visual; null when the key is in no keyboard.
		/// </summary>
		protected VirtualKeyboard FindKeyboard()
		{
			DependencyObject parent = this;
			while (parent != null && !(parent is VirtualKeyboard))
			{
				// A Visual whose visual parent is null also falls back to its logical parent, so
				// the walk can cross from a visual root to its logical owner.
				parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent);
			}

			return parent as VirtualKeyboard;
		}
	}
}
