/*
 * Supplies the display and price decimal counts, read from Config on each access so settings
 * changes apply without a restart; Initialize needs no setup.
 */
using System;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using IFormatProvider = Brinevex.Pos.Core.IFormatProvider;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Order]
  public class GenericPrinterFormatProvider : IFormatProvider
  {
    public int NumberOfDecimalPlacesDisplay => Configuration<Config>.Instance.DecimalPlaces;
    public int NumberOfDecimalPlaces => Configuration<Config>.Instance.PriceDecimalPlaces;
    public void Initialize()
    {
    }
  }
}
