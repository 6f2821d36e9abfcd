/*
 * Event data for a selected date range, with both bounds stored exactly as passed.
 */
using System;

namespace Brinevex.Pos.Common
{
	public class SelectedPeriodEventArgs : EventArgs
	{
		public SelectedPeriodEventArgs(DateTime start, DateTime end)
		{
			Start = start;
			End = end;
		}

		public DateTime Start { get; set; }
		public DateTime End { get; set; }
	}
}
