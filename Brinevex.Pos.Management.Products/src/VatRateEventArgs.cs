/*
 * Event data from a VAT rate editor: the rate, its edit mode, and whether editing was cancelled.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Products
{
    public class VatRateEventArgs : EventArgs
    {
        public VATRate VATRate { get; set; }

        public EditMode EditMode { get; set; }
        public bool IsCanceled { get; set; }
    }
}
