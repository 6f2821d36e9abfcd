/*
 * Marks fiscalized documents as not editable. Assigning Document re-runs Validate, which sets
 * IsReadOnly when the document has an Id and its type code is the sales (200) or refund (220)
 * code. Notification then returns the translated edit-not-allowed message, and otherwise null.
 */
using System;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.EInvoice.Ksa
{
    public class EInvoiceDocumentEditPlugin : IDocumentReadOnlyPlugin
    {
        private Core.Models.Document _document;

        public string Notification {
            get
            {
                return IsReadOnly ? Brinevex.Common.Text.TranslationService.GetTranslation("EInvoice.Security.Edit.NotAllowed") : default(string);
            }
        }

        private void Validate()
        {
            IsReadOnly = Document?.Id != null && (EInvoiceModule.SALES_DOCUMENT_TYPE_CODE.Equals(Document?.DocumentType?.Code) || EInvoiceModule.REFUND_DOCUMENT_TYPE_CODE.Equals(Document?.DocumentType?.Code));
        }

        /// <inheritdoc />
        public Core.Models.Document Document
        {
            get
            {
                return _document;
            }
            set
            {
                // IsReadOnly has a public setter, so a value set by hand lasts only until the next
                // Document assignment, which recomputes it.
                _document = value;

                Validate();
            }
        }

        /// <inheritdoc />
        public bool IsReadOnly { get; set; } = false;

        /// <inheritdoc />
        public void Initialize()
        {

        }
    }
}
