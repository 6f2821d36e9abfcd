// Stand-in for FastReport's BorderLines: the sides of an object that have a border line.
using System;

namespace FastReport
{
    [Flags]
    public enum BorderLines
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        All = Left | Right | Top | Bottom
    }
}
