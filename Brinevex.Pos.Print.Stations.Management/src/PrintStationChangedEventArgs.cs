using System;
using Brinevex.Pos.Print.Stations.Models;

namespace Brinevex.Pos.Print.Stations.Management
{
    /// <summary>
    /// The station that a station editor has saved.
    /// </summary>
    public class PrintStationChangedEventArgs : EventArgs
    {
        public PrintStationChangedEventArgs(PrintStation printStation)
        {
            PrintStation = printStation;
        }

        public PrintStation PrintStation { get; }
    }
}
