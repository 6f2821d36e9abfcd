/*
 * Event arguments carrying a decimal value from the numeric keyboard; without an argument it stays
 * zero.
 */
using System;

namespace Brinevex.Pos.Common.Events
{
    public class NumericKeyboardEventArgs : EventArgs
    {
        public NumericKeyboardEventArgs()
        {
        }
        public NumericKeyboardEventArgs(decimal value)
        {
            Value = value;
        }

        public decimal Value { get; set; }
    }
}
