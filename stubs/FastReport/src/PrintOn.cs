// Stand-in for FastReport's PrintOn: the pages a band is printed on.
using System;

namespace FastReport
{
    [Flags]
    public enum PrintOn
    {
        FirstPage = 1
    }
}
