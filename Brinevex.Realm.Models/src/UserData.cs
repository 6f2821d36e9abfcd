/*
 * Groups, as plain settable properties, one installation's device id, display and language
 * choices, printer set-up, stock and tax options, and counters such as last ids and report
 * numbers, with no logic of its own.
 */
using System;

namespace Brinevex.Realm.Models
{
    /// <summary>
    /// How an installation is set up and used, as the updater reports it to the cloud service.
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// Not nullable, so an unset DeviceId keeps the Guid default instead of null.
        /// </summary>
        public Guid DeviceId { get; set; }

        public string ScreenResolution { get; set; }

        public string ColorScheme { get; set; }

        public string Language { get; set; }

        public string Layout { get; set; }

        public string ProductSearchType { get; set; }

        public bool IsAutoUpdateEnabled { get; set; }

        public bool IsUsingVirtualKeyboard { get; set; }

        public bool IsUsingFloorPlans { get; set; }

        public bool IsUsingRtl { get; set; }

        /// <summary>
        /// These counters are plain ints, so a missing value reads as 0 rather than being absent.
        /// </summary>
        public int LastDocumentId { get; set; }

        public int LastProductId { get; set; }

        public int LastProductGroupId { get; set; }

        public int LastPromotionId { get; set; }

        /// <summary>
        /// The printer's name and type are free text, while whether it is used is a separate flag.
        /// </summary>
        public string ReceiptPrinter { get; set; }

        public bool IsReceiptPrinterEnabled { get; set; }

        public string ReceiptPrinterType { get; set; }

        public bool IsUsingCurrencySymbol { get; set; }

        public bool IsStockControlEnabled { get; set; }

        public bool IsMovingAveragePriceEnabled { get; set; }

        public int ZReportNumber { get; set; }

        public int NumberOfInventoryCounts { get; set; }

        public bool IsUsingPricesBeforeTax { get; set; }

        public bool IsUsingDiscountsBeforeTax { get; set; }

        public bool IsUsingCustomInvoiceTemplate { get; set; }

        public bool IsUsingTaxes { get; set; }

        public bool IsUsingTaxInclusivePrices { get; set; }
    }
}
