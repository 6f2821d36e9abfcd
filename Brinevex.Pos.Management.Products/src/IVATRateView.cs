/*
 * Editor for one VAT rate, its edit mode, and an event raised on save or cancel.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Products
{
    public interface IVATRateView
    {
        VATRate VATRate { get; set; }

        EditMode EditMode { get; set; }

        event EventHandler<VatRateEventArgs> VATRateChanged;
    }
}
