/*
 * Overrides print template labels with the texts set in Config. Each non-empty text is written
 * into the shared translation dictionary under its label key. Nothing is written when
 * UseLocalizedLabelsInTemplates is off.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.ReceiptPrinter
{
  public class TranslationProvider : ITranslationProvider
  {
    /// <summary>
    /// Sets custom translations that can be configured.
    /// </summary>
    public void Initialize()
    {
      if(Configuration<Config>.Instance.UseLocalizedLabelsInTemplates == false)
      {
        return;
      }

      // Print.Labels.General.TaxNumber is written from TaxNumberText and later from
      // CustomerTaxNumberText, so when both are set the customer tax number text is the one that
      // remains.
      this.Register("Print.Labels.General.TaxNumber", Configuration<Config>.Instance.TaxNumberText);
      this.Register("Print.Labels.General.TaxNumber", Configuration<Config>.Instance.TaxNumberText);
      // CustomerText becomes the invoice Bill To label, and ReceiptNumberText becomes the invoice
      // number label.
      this.Register("Print.Labels.Documents.Invoice.BillTo", Configuration<Config>.Instance.CustomerText);
      this.Register("Print.Labels.Documents.Invoice.InvoiceNumber", Configuration<Config>.Instance.ReceiptNumberText);
      this.Register("Print.Labels.General.TaxNumber", Configuration<Config>.Instance.CustomerTaxNumberText);
      this.Register("Print.Labels.General.Code", Configuration<Config>.Instance.CustomerCodeText);
      this.Register("Print.Labels.General.Phone", Configuration<Config>.Instance.CustomerPhoneNumberText);
      this.Register("Print.Labels.General.Email", Configuration<Config>.Instance.CustomerEmailText);
      this.Register("Print.Labels.General.Subtotal", Configuration<Config>.Instance.TotalBeforeTaxText);
      this.Register("Print.Labels.General.Discount", Configuration<Config>.Instance.DiscountText);
      this.Register("Print.Labels.General.Total", Configuration<Config>.Instance.TotalText);
      this.Register("Print.Labels.Documents.Invoice.PaidAmount", Configuration<Config>.Instance.PaidAmountText);
      this.Register("Print.Labels.Documents.Invoice.AmountDue", Configuration<Config>.Instance.AmountDueText);
      this.Register("Print.Labels.General.DueDate", Configuration<Config>.Instance.DueDateText);
      this.Register("Print.Labels.Documents.Invoice.OutstandingBalance", Configuration<Config>.Instance.OutstandingBalanceText);
    }

    private void Register(string key, string value)
    {
      // Null or empty values are skipped, so the key keeps its existing translation; a set value
      // replaces it through indexer assignment.
      if (string.IsNullOrEmpty(value) == false)
      {
        TranslationService.LanguageDictionary[key] = value;
      }
    }
  }
}
