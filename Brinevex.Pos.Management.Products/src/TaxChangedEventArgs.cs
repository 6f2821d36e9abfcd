/*
 * Event data for a tax edit: the tax, the edit mode and a cancel flag.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Products
{
    public class TaxChangedEventArgs : EventArgs
    {
        public Tax Tax { get; set; }

        public EditMode EditMode { get; set; }

        public bool IsCanceled { get; set; }
    }
}
