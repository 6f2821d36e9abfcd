/*
 * Event arguments with a date fixed at construction, plus IsCanceled and ErrorMessage properties
 * that handlers can set.
 */
using System;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class StockDateEventArgs : EventArgs
    {
        public StockDateEventArgs(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; private set; }

        public bool IsCanceled { get; set; }

        public string ErrorMessage { get; set; }
    }
}
