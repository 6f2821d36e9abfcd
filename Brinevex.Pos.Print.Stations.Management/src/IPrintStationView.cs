/*
 * Contract for a print station editor view: it holds the edit mode and the station being edited,
 * and raises PrintStationChanged.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Models;
using System;

namespace Brinevex.Pos.Print.Stations.Management
{
    internal interface IPrintStationView
    {
        EditMode EditMode { get; set; }

        PrintStation PrintStation { get; set; }

        event EventHandler<PrintStationChangedEventArgs> PrintStationChanged;
    }
}
