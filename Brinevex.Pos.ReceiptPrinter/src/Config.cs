/*
 * Holds the receipt printer settings persisted to Brinevex.ReceiptPrinter.properties, which the
 * rest of the module reads through Configuration<Config>.Instance. The number settings feed the
 * money formats and rounding, the print switches and label texts shape receipts, and
 * ShowCashDrawerButton drives both button-bar plugins. A label text is stored only when non-empty;
 * an empty one leaves the built-in translation in place. Clone returns a copy whose
 * CustomerDetails can be edited apart from the live instance.
 */
using System.Xml.Serialization;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Configuration("Brinevex.ReceiptPrinter.properties")]
  public class Config : Configuration<Config>
  {
    /// <summary>
    /// Sets the display precision. It becomes the N and C format precision (2 gives N2 and C2) and
    /// GenericPrinterFormatProvider's display decimals.
    /// </summary>
    public int DecimalPlaces { get; set; } = 2;

    /// <summary>
    /// Sets the price precision, exposed as GenericPrinterFormatProvider.NumberOfDecimalPlaces. The
    /// default of 4 keeps two more digits than the 2 shown.
    /// </summary>
    public int PriceDecimalPlaces { get; set; } = 4;

    /// <summary>
    /// Returned by ReceiptPrinterModule as the answer to the IsUsingCurrencySymbol user data query.
    /// </summary>
    public bool UseSystemFormat { get; set; } = true;

    public bool PrintTaxes { get; set; } = true;

    public bool PrintItemsCount { get; set; } = true;

    public bool PrintOrderNumber { get; set; } = true;

    public bool PrintMeasurementUnit { get; set; } = true;

    public bool PrintItemsQuantity { get; set; }

    public bool PrintTaxName { get; set; }

    public bool PrintOutstandingBalance { get; set; }

    public bool ShortReceiptNumber { get; set; }

    /// <summary>
    /// Left out of the XML because ReportsOption writes the flags value instead.
    /// </summary>
    [XmlIgnore]
    public FiscalReports Reports { get; set; } = FiscalReports.XReport | FiscalReports.ZReport;

    /// <summary>
    /// Serialized under the element name PrintReports as the numeric value of the flags, so the
    /// default XReport | ZReport is saved as the bitwise OR of both flag values.
    /// </summary>
    [XmlElement("PrintReports")]
    public int ReportsOption
    {
      get
      {
        return (int)this.Reports;
      }
      set
      {
        // Any int is accepted and cast without checks, so unknown bits read from the file stay in
        // the flags value.
        this.Reports = (FiscalReports)value;
      }
    }

    #region Print labels

    /// <summary>
    /// Each label below has a ShouldSerialize method that XmlSerializer calls to skip null or empty
    /// texts, so unset labels are not written to the file.
    /// </summary>
    public string TaxNumberText { get; set; }
    
    public bool ShouldSerializeTaxNumberText()
    {
      return !string.IsNullOrEmpty(this.TaxNumberText);
    }
    
    public string ReceiptNumberText { get; set; }
    
    public bool ShouldSerializeReceiptNumberText()
    {
      return !string.IsNullOrEmpty(this.ReceiptNumberText);
    }
    
    public string RefundNumberText { get; set; }
    
    public bool ShouldSerializeRefundNumberText()
    {
      return !string.IsNullOrEmpty(this.RefundNumberText);
    }

    public string CustomerText { get; set; }

    public bool ShouldSerializeCustomerText()
    {
      return !string.IsNullOrEmpty(this.CustomerText);
    }
    
    public string CustomerAddressText { get; set; }
    
    public bool ShouldSerializeCustomerAddressText()
    {
      return !string.IsNullOrEmpty(this.CustomerAddressText);
    }
    
    public string CustomerTaxNumberText { get; set; }
    
    public bool ShouldSerializeCustomerTaxNumberText()
    {
      return !string.IsNullOrEmpty(this.CustomerTaxNumberText);
    }

    public string CustomerCodeText { get; set; }

    public bool ShouldSerializeCustomerCodeText()
    {
      return !string.IsNullOrEmpty(this.CustomerCodeText);
    }

    public string CustomerPhoneNumberText { get; set; }
    
    public bool ShouldSerializeCustomerPhoneNumberText()
    {
      return !string.IsNullOrEmpty(this.CustomerPhoneNumberText);
    }

    public string CustomerEmailText { get; set; }
    
    public bool ShouldSerializeCustomerEmailText()
    {
      return !string.IsNullOrEmpty(this.CustomerEmailText);
    }
    
    public string TotalBeforeTaxText { get; set; }
    
    public bool ShouldSerializeTotalBeforeTaxText()
    {
      return !string.IsNullOrEmpty(this.TotalBeforeTaxText);
    }
    
    public string TaxPercentText { get; set; }
    
    public bool ShouldSerializeTaxPercentText()
    {
      return !string.IsNullOrEmpty(this.TaxPercentText);
    }
    
    public string TotalText { get; set; }
    
    public bool ShouldSerializeTotalText()
    {
      return !string.IsNullOrEmpty(this.TotalText);
    }
    
    public string PaidAmountText { get; set; }
    
    public bool ShouldSerializePaidAmountText()
    {
      return !string.IsNullOrEmpty(this.PaidAmountText);
    }
    
    
    public string ChangeAmountText { get; set; }

    public bool ShouldSerializeChangeAmountText()
    {
      return !string.IsNullOrEmpty(this.ChangeAmountText);
    }
    
    public string TotalSavingsText { get; set; }
    
    public bool ShouldSerializeTotalSavingsText()
    {
      return !string.IsNullOrEmpty(this.TotalSavingsText);
    }
    
    public string OutstandingBalanceText { get; set; }
    
    public bool ShouldSerializeOutstandingBalanceText()
    {
      return !string.IsNullOrEmpty(this.OutstandingBalanceText);
    }

    public string DiscountText { get; set; }

    public bool ShouldSerializeDiscountText()
    {
      return !string.IsNullOrEmpty(this.DiscountText);
    }
    
    public string ItemsCountText { get; set; }

    public bool ShouldSerializeItemsCountText()
    {
      return !string.IsNullOrEmpty(this.ItemsCountText);
    }
    
    public string OrderNumberText { get; set; }

    public bool ShouldSerializeOrderNumberText()
    {
      return !string.IsNullOrEmpty(this.OrderNumberText);
    }
    
    public string AmountDueText { get; set; }
    
    public bool ShouldSerializeAmountDueText()
    {
      return !string.IsNullOrEmpty(this.AmountDueText);
    }

    public string DueDateText { get; set; }

    public bool ShouldSerializeDueDateText()
    {
      return !string.IsNullOrEmpty(this.DueDateText);
    }
    
    public string UserText { get; set; }

    public bool ShouldSerializeUserText()
    {
      return !string.IsNullOrEmpty(this.UserText);
    }

    /// <summary>
    /// Created by default, which Clone needs because it calls Clone on this object without a null
    /// check.
    /// </summary>
    public CustomerDetails CustomerDetails { get; set; } = new CustomerDetails();

    /// <summary>
    /// When false, TranslationProvider registers none of the label texts.
    /// </summary>
    public bool UseLocalizedLabelsInTemplates { get; set; } = true;
    #endregion

    /// <summary>
    /// Read by CashDrawerPlugin.IsVisible and by the button-bar visibility settings plugin.
    /// </summary>
    public bool ShowCashDrawerButton { get; set; } = true;

    public override object Clone()
    {
      var clone = base.Clone() as Config;

      // The customer details are cloned separately, so editing the clone's switches leaves the
      // live instance untouched.
      clone.CustomerDetails = this.CustomerDetails.Clone() as CustomerDetails;

      return clone;
    }
  }
}
