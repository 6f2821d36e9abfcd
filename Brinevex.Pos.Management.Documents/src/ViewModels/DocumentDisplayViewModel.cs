/*
 * Wraps one document for list display and exposes its fields as pass-through properties, so views
 * bind to the wrapper while the data stays in the document. Only selection, paid status and update
 * date are writable and raise change notifications. The rest read the document on every access and
 * raise none.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    public class DocumentDisplayViewModel : ViewModelBase
    {
        private bool _isSelected;

        public DocumentDisplayViewModel(Pos.Core.Models.Document document)
        {
            this.Document = document;
        }

        public Document Document { get; }

        /// <summary>
        /// Selection state lives only here, not on the document. It notifies on every set, even
        /// when the value does not change.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                _isSelected = value;
                this.OnPropertyChanged(nameof(IsSelected));
            }
        }

        public object Id => this.Document.Id;
        public List<DocumentItem> Items => this.Document.Items;
        public string Number => this.Document.Number;
        /// <summary>
        /// Writes straight into the wrapped document, so anything else holding that same document
        /// instance sees the new status.
        /// </summary>
        public PaidStatus PaidStatus
        {
            get => this.Document.PaidStatus;
            set
            {
                this.Document.PaidStatus = value;
                this.OnPropertyChanged(nameof(PaidStatus));
            }
        }
        public string ReferenceDocumentNumber => this.Document.ReferenceDocumentNumber;
        public DocumentType DocumentType => this.Document.DocumentType;
        public Customer Customer => this.Document.Customer;
        public DateTime Date => this.Document.Date;
        public CashRegister CashRegister => this.Document.CashRegister;
        public string OrderNumber => this.Document.OrderNumber;
        public string PaymentTypesNames => this.Document.PaymentTypesNames;
        public User User => this.Document.User;
        public string DiscountText => this.Document.DiscountText;
        public decimal Total => this.Document.Total;
        public string InternalNote => this.Document.InternalNote;
        public string Note => this.Document.Note;
    
        public DateTime DateCreated => this.Document.DateCreated;

        /// <summary>
        /// Like PaidStatus, this writes through to the document and notifies, so a list sorted or
        /// shown by update date can refresh.
        /// </summary>
        public DateTime DateUpdated
        {
            get => this.Document.DateUpdated;
            set
            {
                this.Document.DateUpdated = value;
                this.OnPropertyChanged(nameof(DateUpdated));
            }
        }
    }
}
