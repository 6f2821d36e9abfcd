/*
 * Rounds prices, quantities and totals, and keeps the money format string in step with the
 * configured display places. It sets the format at startup and again on each settings change.
 */
using System;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Plugin]
  public class DecimalHandler : IDecimalHandler
  {
    public void Initialize()
    {
      StringFormatExtension.MoneyFormat = "N" + Configuration<Config>.Instance.DecimalPlaces;
      
      EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(this.OnSettingsChanged);
    }

    private void OnSettingsChanged(SettingsChangedPayload obj)
    {
      StringFormatExtension.MoneyFormat = "N" + Configuration<Config>.Instance.DecimalPlaces;
      StringFormatExtension.CurrencyFormat = "C" + Configuration<Config>.Instance.DecimalPlaces;
    }

    public decimal GetPrice(decimal number)
    {
      // Uses the resolved provider's price places with away-from-zero rounding, so at 2 places
      // 2.125 becomes 2.13.
      return Math.Round(number, FormatProviderResolver.GetInstance().NumberOfDecimalPlaces, MidpointRounding.AwayFromZero);
    }

    public decimal GetQuantity(decimal number)
    {
      // No midpoint mode is given, so this rounds to even at 4 places: 1.00005 becomes 1.0000.
      return Math.Round(number, 4);
    }

    public decimal Round(decimal number)
    {
      // Rounds to the display places rather than the price places, after applying ToValidPrice.
      return Math.Round(number.ToValidPrice(), FormatProviderResolver.GetInstance().NumberOfDecimalPlacesDisplay, MidpointRounding.AwayFromZero);
    }
  }
}
