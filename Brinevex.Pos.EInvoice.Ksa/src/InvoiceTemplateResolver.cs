using System;

namespace Brinevex.Pos.EInvoice.Ksa
{
    /// <summary>
    /// Resolved for resolving custom invoice template filename based on language.
    /// </summary>
    /// <remarks>
    /// In order to use this resolver, it must be enabled in configuration (UseCustomInvoiceTemplate).
    /// </remarks>
    public class InvoiceTemplateResolver : Common.IPrintTemplateFileResolver
    {
        private const string INVOICE = "Invoice";
        /// <summary>
        /// Example: root\Templates\Rtl\Ksa\Invoice.frx for a right-to-left language.
        /// </summary>
        private const string DIR_FILE_PATTERN = @"{0}\Templates\{1}\Ksa\{2}.frx";
        private const string RTL_DIR = "Rtl";
        private const string LTR_DIR = "Ltr";

        public void Initialize()
        {
        }

        public bool CanResolve(string templateName)
        {
            // Only the "Invoice" template is handled, matched case-insensitively.
            return INVOICE.Equals(templateName, StringComparison.OrdinalIgnoreCase);
        }

        public string Resolve(string templateName)
        {
            // When disabled, returns null and provides no path.
            if (Config.Instance.UseCustomInvoiceTemplate)
            {
                return string.Format(DIR_FILE_PATTERN,
                    Core.ApplicationData.Instance.RootDirectory,
                    Brinevex.Common.Text.TranslationService.IsRightToLeft ? RTL_DIR : LTR_DIR,
                    INVOICE);
            }

            return null;
        }
    }
}
