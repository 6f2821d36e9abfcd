using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The Z report that closed the cash register and the business day it closed.
    /// </summary>
    public class DayCloseEvenPayload
    {
        public DayCloseEvenPayload(ZReport report, DateTime date)
        {
            Report = report;
            Date = date;
        }

        public ZReport Report { get; }

        public DateTime Date { get; }
    }
}
