/*
 * A WPF touch keyboard that builds its own key controls and turns their presses into simulated
 * input through the WindowsInput InputSimulator. BeginInit creates the key collection and
 * LayoutKeys places it as one nested auto-width Grid per keyboard row. The constructor's command
 * binding routes every VirtualKey.KeyPressedCommand to OnKeyPressed. That handler raises
 * ToggleKeyboard, sends a simulated key for special keys, or types a key's string content as text.
 * Shift and caps state live in three private flags whose properties raise bubbling routed events
 * and PropertyChanged, so keys and bindings can restyle when the state changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsInput;

namespace Brinevex.Pos.Presentation.Controls.Touch.Keyboard
{
    public class VirtualKeyboard : Grid, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isShiftPressed;
        private bool _isCapsLockPressed;
        /// <summary>
        /// When true, caps stays on after character keys. The IsCapsLockLocked setter forces
        /// _isCapsLockPressed to true alongside it.
        /// </summary>
        private bool _isCapsLockLocked;

        /// <summary>
        /// Null until BeginInit runs CreateKeys, and null again after Dispose(true).
        /// </summary>
        private ObservableCollection<VirtualKey> _keys;

        /// <summary>
        /// Defaults to true, and Reset sets it back to true.
        /// </summary>
        public static readonly DependencyProperty CanUserCloseProperty =
            DependencyProperty.Register("CanUserClose", typeof(bool), typeof(VirtualKeyboard), new PropertyMetadata(true));

        /// <summary>
        /// IsShiftPressed drives this as the inverse of the shift state, so it is false while shift
        /// is on.
        /// </summary>
        public static readonly DependencyProperty CanUserChangeCaseProperty =
            DependencyProperty.Register("CanUserChangeCase", typeof(bool), typeof(VirtualKeyboard), new PropertyMetadata(true));

        /// <summary>
        /// Registered on this type with a default of 22.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(VirtualKeyboard), new PropertyMetadata(22D));

        /// <summary>
        /// Each CLR event wrapper forwards to one of the routed events below. Because they bubble,
        /// ancestors of the keyboard can handle them too.
        /// </summary>
        public event RoutedEventHandler ShiftPressed
        {
            add
            {
                AddHandler(VirtualKeyboard.ShiftPressedEvent, value);
            }

            remove
            {
                RemoveHandler(VirtualKeyboard.ShiftPressedEvent, value);
            }
        }

        public event RoutedEventHandler CapsLockPressed
        {
            add
            {
                AddHandler(VirtualKeyboard.CapsLockPressedEvent, value);
            }

            remove
            {
                RemoveHandler(VirtualKeyboard.CapsLockPressedEvent, value);
            }
        }

        public event RoutedEventHandler ToggleKeyboard
        {
            add
            {
                AddHandler(VirtualKeyboard.ToggleKeyboardEvent, value);
            }

            remove
            {
                RemoveHandler(VirtualKeyboard.ToggleKeyboardEvent, value);
            }
        }

        public static readonly RoutedEvent ShiftPressedEvent = EventManager.RegisterRoutedEvent("ShiftPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VirtualKeyboard));
        public static readonly RoutedEvent CapsLockPressedEvent = EventManager.RegisterRoutedEvent("CapsLockPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VirtualKeyboard));
        public static readonly RoutedEvent ToggleKeyboardEvent = EventManager.RegisterRoutedEvent("ToggleKeyboard", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VirtualKeyboard));

        /// <summary>
        /// Keys are not created here but in BeginInit. The command binding catches
        /// KeyPressedCommand as it routes up from any child key.
        /// </summary>
        public VirtualKeyboard()
        {
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            CommandBindings.Add(new CommandBinding(VirtualKey.KeyPressedCommand, OnKeyPressed));
        }

        /// <summary>
        /// Each key carries a GridRow and GridColumn. LayoutKeys groups keys by row into separate
        /// grids, so a key's row picks its nested grid and a gap in a row's columns leaves an empty
        /// auto-width column.
        /// </summary>
        private void CreateKeys()
        {
            _keys = new ObservableCollection<VirtualKey>();

            _keys.Add(new ShiftableKey("q", "1"));
            _keys.Add(new ShiftableKey("w", "2", 0, 1));
            _keys.Add(new ShiftableKey("e", "3", 0, 2));
            _keys.Add(new ShiftableKey("r", "4", 0, 3));
            _keys.Add(new ShiftableKey("t", "5", 0, 4));
            _keys.Add(new ShiftableKey("y", "6", 0, 5));
            _keys.Add(new ShiftableKey("u", "7", 0, 6));
            _keys.Add(new ShiftableKey("i", "8", 0, 7));
            _keys.Add(new ShiftableKey("o", "9", 0, 8));
            _keys.Add(new ShiftableKey("p", "0", 0, 9));

            // Backspace
            _keys.Add(new StandardKey {
                SpecialKey = SpecialKey.Backspace, GridRow = 0, GridColumn = 10, ColumnSpread = 2 });

            // Row 2
            _keys.Add(new ShiftableKey("a", "!", 1, 0) { Indent = true });
            _keys.Add(new ShiftableKey("s", "@", 1, 1));
            _keys.Add(new ShiftableKey("d", "#", 1, 2));
            _keys.Add(new ShiftableKey("f", "/", 1, 3));
            _keys.Add(new ShiftableKey("g", "^", 1, 4));
            _keys.Add(new ShiftableKey("h", "&", 1, 5));
            _keys.Add(new ShiftableKey("j", "*", 1, 6));
            _keys.Add(new ShiftableKey("k", "(", 1, 7));
            _keys.Add(new ShiftableKey("l", ")", 1, 8));
            _keys.Add(new ShiftableKey("'", "\"", 1, 9));
            _keys.Add(new EnterKey("enter") { GridRow = 1, GridColumn = 10 });

            // Row 3
            _keys.Add(new CapsKey { GridColumn = 0, GridRow = 2, InvertBackground = true });
            _keys.Add(new ShiftableKey("z", "-", 2, 1));
            _keys.Add(new ShiftableKey("x", "_", 2, 2));
            _keys.Add(new ShiftableKey("c", "[", 2, 3));
            _keys.Add(new ShiftableKey("v", "]", 2, 4));
            _keys.Add(new ShiftableKey("b", "|", 2, 5));
            _keys.Add(new ShiftableKey("n", "<", 2, 6));
            _keys.Add(new ShiftableKey("m", ">", 2, 7));
            _keys.Add(new ShiftableKey(",", "+", 2, 8));
            _keys.Add(new ShiftableKey(".", "=", 2, 9));
            _keys.Add(new ShiftableKey("?", "~", 2, 10));
            _keys.Add(new CapsKey { GridColumn = 11, GridRow = 2, InvertBackground = true });


            // Row 4
            _keys.Add(new ToggleKeyboardKey { GridColumn = 0, GridRow = 3, InvertBackground = true });
            // Its SpecialKey is Shift, so a press only toggles IsShiftPressed and never types
            // "&123" or "ABC".
            _keys.Add(new ShiftableKey("&123", "ABC") { SpecialKey = SpecialKey.Shift, GridColumn = 1, GridRow = 3, InvertBackground = true });
            _keys.Add(new ShiftableKey("@", ".", 3, 2) { InvertBackground = true });
            // The content is empty. SpecialKey.Space makes OnKeyPressed send the SPACE key rather
            // than text.
            _keys.Add(new StandardKey(string.Empty) { SpecialKey = SpecialKey.Space, GridColumn = 3, GridRow = 3, ColumnSpread = 5 });
            // AltTab is handled in OnKeyPressed as a Shift+Tab stroke, which moves focus
            // backwards. "next" sends a plain Tab.
            _keys.Add(new StandardKey("prev", 3, 4) { IgnoreCaps = true, InvertBackground = true, SpecialKey = SpecialKey.AltTab });
            _keys.Add(new StandardKey("next", 3, 5) { IgnoreCaps = true, InvertBackground = true, SpecialKey = SpecialKey.Tab });
            _keys.Add(new StandardKey { SpecialKey = SpecialKey.Left, GridColumn = 6, GridRow = 3, InvertBackground = true });
            _keys.Add(new StandardKey { SpecialKey = SpecialKey.Right, GridColumn = 7, GridRow = 3, InvertBackground = true });

            // Must run after every key is added, because it reads the row and column maxima only
            // once. A key added later would never be placed.
            LayoutKeys();
        }

        private void LayoutKeys()
        {
            // Max throws InvalidOperationException on an empty collection. With the keys above,
            // maxRow is 3, which yields four row definitions.
            var maxRow = _keys.Max(x => x.GridRow);

            for (var i = 0; i <= maxRow; i++)
            {
                RowDefinitions.Add(new RowDefinition());
            }

            for (var i = 0; i <= maxRow; i++)
            {
                // This deferred query captures i, but it is enumerated in the foreach below before
                // i changes, so it sees the current row.
                var row = _keys.Where(x => x.GridRow == i);

                // For example, row 2 reaches column 11 with the right CapsKey, so its grid gets 12
                // auto-width columns.
                var maxColumn = _keys.Where(x => x.GridRow == i).Max(x => x.GridColumn);

                // Left alignment keeps rows with fewer columns flush with the left edge instead of
                // centred.
                Grid grid = new Grid() { HorizontalAlignment = HorizontalAlignment.Left };

                for (var j = 0; j <= maxColumn; j++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }

                foreach (var key in row)
                {
                    grid.Children.Add(key);
                }

                Children.Add(grid);
                
                // Places the nested grid in the outer row that matches the keys it holds.
                grid.SetValue(Grid.RowProperty, i);
            }
        }
        
        private void OnKeyPressed(object sender, ExecutedRoutedEventArgs e)
        {
            var focusedElement = FocusManager.GetFocusedElement(Application.Current.MainWindow);
            // Assumes the command came from a VirtualKey. Any other OriginalSource throws
            // InvalidCastException.
            var virtualKey = ((VirtualKey)e.OriginalSource);

            // Handled first and returns early, so pressing the toggle key does not clear a
            // one-shot caps state.
            if (virtualKey is ToggleKeyboardKey)
            {
                RaiseEvent(new RoutedEventArgs(VirtualKeyboard.ToggleKeyboardEvent, this));
                return;
            }

            if (virtualKey.SpecialKey != SpecialKey.None)
            {
                switch (virtualKey.SpecialKey)
                {
                    case SpecialKey.Backspace:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.BACK);
                        break;
                    // Only flips the shift state, and no key is sent. The setter also clears both
                    // caps flags.
                    case SpecialKey.Shift:
                        IsShiftPressed = !IsShiftPressed;
                        break;
                    case SpecialKey.Ctrl:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.CONTROL);
                        break;
                    // Caps cycles through three states. Off becomes one-shot pressed, because the
                    // pressed setter also clears the lock. Pressed becomes locked. Locked becomes
                    // off, because setting pressed to false also resets the lock.
                    case SpecialKey.CapsLock:
                        if (IsCapsLockPressed && !IsCapsLockLocked)
                        {
                            IsCapsLockLocked = true;
                        }
                        else
                        {
                            IsCapsLockPressed = !IsCapsLockPressed;
                        }
                        break;
                    case SpecialKey.Tab:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.TAB);
                        break;
                    case SpecialKey.AltTab:
                        // Sends Shift+Tab, used by the "prev" key.
                        InputSimulator.SimulateModifiedKeyStroke(VirtualKeyCode.SHIFT, VirtualKeyCode.TAB);
                        break;
                    case SpecialKey.Left:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.LEFT);
                        break;
                    case SpecialKey.Right:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.RIGHT);
                        break;
                    case SpecialKey.Space:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.SPACE);
                        break;
                    case SpecialKey.Enter:
                        InputSimulator.SimulateKeyPress(VirtualKeyCode.RETURN);
                        break;
                }
            }
            else if(virtualKey.Content is string)
            {
                InputSimulator.SimulateTextEntry(virtualKey.Content as string);
            }

            // Makes an unlocked caps one-shot. After any non-special key it turns off, while a
            // locked caps survives. Special keys such as Space or Enter leave it as it is.
            if(virtualKey.SpecialKey == SpecialKey.None && !IsCapsLockLocked)
            {
                IsCapsLockPressed = false;
            }
        }

        /// <summary>
        /// Uses a single null check on the event before raising it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsCapsLockPressed
        {
            get
            {
                return _isCapsLockPressed;
            }
            // Any real change also clears the lock, so writing this property directly never leaves
            // caps locked. CapsLockPressedEvent is raised once here and possibly again by the lock
            // setter.
            set
            {
                if(_isCapsLockPressed != value)
                {
                    _isCapsLockPressed = value;

                    IsCapsLockLocked = false;

                    RaiseEvent(new RoutedEventArgs(VirtualKeyboard.CapsLockPressedEvent));

                    OnPropertyChanged("IsCapsLockPressed");
                }
            }
        }

        public bool IsCapsLockLocked
        {
            get
            {
                return _isCapsLockLocked;
            }
            // Turning the lock on sets the pressed field directly, bypassing the pressed setter,
            // which would clear the lock again. So no PropertyChanged is raised for
            // IsCapsLockPressed. Turning the lock off leaves the pressed flag unchanged.
            set
            {
                if (_isCapsLockLocked != value)
                {
                    _isCapsLockLocked = value;

                    if (value)
                    {
                        _isCapsLockPressed = value;
                    }

                    RaiseEvent(new RoutedEventArgs(VirtualKeyboard.CapsLockPressedEvent));

                    OnPropertyChanged("IsCapsLockLocked");
                }
            }
        }

        public bool IsShiftPressed
        {
            get
            {
                return _isShiftPressed;
            }
            // Any shift change resets caps entirely. The routed shift event fires before the caps
            // flags are cleared, so handlers see the old caps state.
            set
            {
                if (_isShiftPressed != value)
                {
                    _isShiftPressed = value;

                    RaiseEvent(new RoutedEventArgs(VirtualKeyboard.ShiftPressedEvent));

                    IsCapsLockPressed = false;
                    IsCapsLockLocked = false;

                    if (!value)
                    {
                        if (_isCapsLockLocked)
                        {
                            RaiseEvent(new RoutedEventArgs(VirtualKeyboard.CapsLockPressedEvent));
                        }
                    }

                    // Case changes are disabled while shift is on.
                    CanUserChangeCase = !value;

                    OnPropertyChanged("IsShiftPressed");
                }
            }
        }

        public bool CanUserClose
        {
            get { return (bool)GetValue(CanUserCloseProperty); }
            set { SetValue(CanUserCloseProperty, value); }
        }

        public bool CanUserChangeCase
        {
            get { return (bool)GetValue(CanUserChangeCaseProperty); }
            set { SetValue(CanUserChangeCaseProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Keys are built on each BeginInit call. A second call would add another set of row
        /// definitions and nested grids. A keyboard created in code without BeginInit shows no
        /// keys.
        /// </summary>
        public override void BeginInit()
        {
            CreateKeys();

            base.BeginInit();
        }

        /// <summary>
        /// Shift is cleared first because its setter also resets caps. The caps setters that follow
        /// are then no-ops unless shift was already off. Every setter here does nothing when the
        /// value is unchanged.
        /// </summary>
        public void Reset()
        {
            IsShiftPressed = false;
            IsCapsLockLocked = false;
            IsCapsLockPressed = false;

            CanUserClose = true;
        }

        /// <summary>
        /// Dispose(false) performs no work, so the finalizer has no effect beyond calling it.
        /// </summary>
        ~VirtualKeyboard()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only empties and drops the collection. The key controls already added to the nested row
        /// grids stay in the visual tree.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (_keys != null)
                {
                    _keys.Clear();
                    _keys = null;
                }
            }
        }
    }
}
