/*
 * Report kinds as bit flags that combine, such as ItemsReport | ZReport giving 0x05.
 */
using System;

namespace Brinevex.Pos.Core
{
    [Flags]
    public enum FiscalReports
    {
        None = 0,
        ItemsReport = 0x01,
        XReport = 0x02,
        ZReport = 0x04
    }
}
