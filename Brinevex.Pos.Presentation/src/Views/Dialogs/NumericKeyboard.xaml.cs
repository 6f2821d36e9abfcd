/*
 * Keeps the entry as text in the display and parses it only on OK. Value sets a starting number
 * and arms the replace flag, digit and separator keys append text, the sign key toggles a leading
 * negative sign, and Clear empties the display. OK parses with the current culture's number
 * format, checks the minimum and stores the parsed number through Value.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Keypad for a number. OK raises ValueChanged once with the entered value and closes with true;
    /// any other closing (Cancel, a tap beside the dialog) raises Canceled.
    /// </summary>
    [MapType(typeof(INumericKeyboard))]
    public partial class NumericKeyboard : ModalDialog, INumericKeyboard
    {
        /// <summary>
        /// Read on every use, so parsing and the sign follow the culture current at that moment;
        /// the separator button's label is set only once, in the constructor.
        /// </summary>
        private static NumberFormatInfo Format => CultureInfo.CurrentCulture.NumberFormat;

        private decimal value;
        private bool allowNegativeValue;
        /// <summary>
        /// True while the display shows a value set through Value rather than typed text.
        /// </summary>
        private bool replace;

        public event EventHandler<NumericKeyboardEventArgs> ValueChanged;

        public event EventHandler Canceled;

        public NumericKeyboard()
        {
            InitializeComponent();
            separator.Content = Format.NumberDecimalSeparator;
        }

        public override bool AllowBackdrop => true;

        public string Title { get => title.Text; set => title.Text = value; }

        public string Subtitle { get => subtitle.Text; set => subtitle.Text = value; }

        /// <summary>
        /// Shown as the starting value; the first key pressed replaces it.
        /// </summary>
        public decimal Value
        {
            get => value;
            set
            {
                this.value = value;
                // Up to ten decimal places with trailing zeros dropped: 12.50 shows as 12.5 and 3
                // as 3.
                display.Text = value.ToString("0.##########", Format);
                replace = true;
            }
        }

        public bool AllowNegativeValue
        {
            get => allowNegativeValue;
            set
            {
                allowNegativeValue = value;
                sign.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checked only while negative values are not allowed.
        /// </summary>
        public decimal MinValue { get; set; }

        private void OnKey(object sender, RoutedEventArgs e)
        {
            // The key's text is its button Content, so every button routed here must hold a
            // string.
            var key = (string)((Button)e.OriginalSource).Content;

            if (replace)
            {
                display.Text = string.Empty;
                replace = false;
            }

            // Only a second separator is refused: with 1.5 shown, pressing the separator leaves it
            // unchanged, while digits are always appended.
            if (key != Format.NumberDecimalSeparator || !display.Text.Contains(key))
            {
                display.Text += key;
            }
        }

        private void OnSign(object sender, RoutedEventArgs e)
        {
            // Toggles: 12 becomes -12 and back. Clearing replace keeps the starting value, now
            // signed, so the next key extends it instead of wiping it.
            display.Text = display.Text.StartsWith(Format.NegativeSign) ? display.Text.Substring(Format.NegativeSign.Length) : Format.NegativeSign + display.Text;
            replace = false;
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            display.Text = string.Empty;
            replace = false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // MinValue is checked only when negatives are disallowed: with MinValue 1, entering
            // 0.5 shows the error with 1 in the message and keeps the dialog open. Text that
            // NumberStyles.Number rejects, including an empty display, gets the same error.
            if (!decimal.TryParse(display.Text, NumberStyles.Number, Format, out var entered) || !AllowNegativeValue && entered < MinValue)
            {
                error.Text = string.Format(TranslationService.GetTranslation("NumericKeyboard.Value.Invalid"), MinValue);
                return;
            }

            // Setting Value also reformats the display and arms replace again.
            Value = entered;
            ValueChanged?.Invoke(this, new NumericKeyboardEventArgs(entered));
            DialogResult = true;
        }

        protected override void OnClosed()
        {
            if (DialogResult != true)
            {
                Canceled?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
