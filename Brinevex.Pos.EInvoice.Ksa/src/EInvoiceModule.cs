/*
 * Adds a KSA e-invoice QR code, and on receipts a title, to FastReport templates, then fills them
 * in at print time. When a supported template loads, OnReportLoaded puts a QR barcode object into
 * a band and, for receipts, splices a title band after the company details band. Before printing,
 * OnBeforePrintReceipt finds that object by name and builds a Base64 TLV value from company and
 * document data. It passes that value as the parameter the barcode text refers to.
 * OnBarcodeBeforePrint centres the barcode on the final pass.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Common.Events;
using Brinevex.Common.Logging;
using FastReport;
using FastReport.Utils;
using Greensoft.TlvLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Brinevex.Pos.EInvoice.Ksa
{
    /// <summary>
    /// Ksa e-invoice module.
    /// </summary>
    [Module(Name = "Brinevex.Pos.EInvoice.Ksa")]
    [ModuleDependency("Brinevex.Pos.Print")]
    [ModuleDependency("Brinevex.Pos.ReceiptPrinter")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.EInvoice.Ksa\Lang")]
    [MinVersion("1.40.1.0")]
    public class EInvoiceModule : LocalizedModule
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<EInvoiceModule>();
        /// <summary>
        /// These object and parameter names link the load-time layout changes to the print-time
        /// lookups and to the bracketed text expressions, so both sides must change together.
        /// </summary>
        private const string E_INVOICE_QR_CODE_KEY = "E_INVOICE_QR_CODE";
        private const string E_INVOICE_QR_CODE_PARAMETER_NAME = "E_INVOICE_QR_CODE_GENERATED_VALUE";
        private const string E_INVOICE_TITLE_KEY = "E_INVOICE_TITLE";
        private const string E_INVOICE_TITLE_PARAMETER_NAME = "E_INVOICE_TITLE_TEXT";
        private const string COMPANY_DETAILS_CHILD_BAND_NAME = "CompanyDetailsChildBand";
        /// <summary>
        /// Document type codes treated as fiscalized; the delete validator and edit plugin compare
        /// against the same values.
        /// </summary>
        internal const string SALES_DOCUMENT_TYPE_CODE = "200";
        internal const string REFUND_DOCUMENT_TYPE_CODE = "220";

        /// <inheritdoc />
        public override void Initialize()
        {
            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Subscribe(OnReportLoaded);
            EventAggregator.Instance.GetEvent<BeforePrintEvent>().Subscribe(OnBeforePrintReceipt);
        }

        private void OnReportLoaded(LoadedReportPayload e)
        {
            // Matching is by file name suffix, so a name such as MyReceipt.frx also matches; other
            // reports are left unchanged.
            if (Config.Instance.SupportedTemplates.Any(x => e.FileName.EndsWith(x)))
            {
                var page = e.Report.Pages[0] as ReportPage;

                bool isReceipt = e.FileName.EndsWith(Config.RECEIPT_TEMPLATE_NAME);
                // False only when the custom invoice template is enabled and this is Invoice.frx;
                // the barcode is then configured here but not put into any band.
                bool addQrCodeobject = !Config.Instance.UseCustomInvoiceTemplate || !e.FileName.EndsWith(Config.INVOICE_TEMPLATE_NAME);

                //create container band
                BandBase reportObjectContainer = isReceipt ? new DataBand() :
                    Config.Instance.QrCodePosition == QrCodePosition.Bottom ? new ChildBand() : (BandBase)(e.Report.Pages[0] as ReportPage).ReportTitle;
                // The container is a new DataBand for receipts, a new ChildBand for Bottom
                // position, and the page's existing ReportTitle for Top. In the Top case CanGrow
                // is switched on for that existing band.
                reportObjectContainer.CanGrow = true;

                // Content width in report units, taken from the printer settings when a printer is
                // given and from the page otherwise, less 2 mm. For example, 80 mm paper with 4 mm
                // margins gives 70 mm, which the next step caps to a MaxWidth of 40 mm.
                float printableArea = ((e.Printer?.Settings.PaperWidth ?? page.PaperWidth) - (e.Printer?.Settings.LeftMargin ?? page.LeftMargin) - (e.Printer?.Settings.RightMargin ?? page.RightMargin)) *
                    Units.Millimeters - 2 * Units.Millimeters;

                float maxPrintableArea = Config.Instance.MaxWidth * Units.Millimeters;
                printableArea = printableArea > maxPrintableArea ? maxPrintableArea : printableArea;

                //create qr code barcode object
                var barcode = e.Report.FindObject(E_INVOICE_QR_CODE_KEY) as FastReport.Barcode.BarcodeObject ?? new FastReport.Barcode.BarcodeObject();
                // An object already named E_INVOICE_QR_CODE in the template is reused and
                // overwritten, otherwise a new one is used.
                barcode.Barcode = new FastReport.Barcode.BarcodeQR();
                barcode.Text = $"[{E_INVOICE_QR_CODE_PARAMETER_NAME}]";
                barcode.AutoSize = false;
                barcode.AllowExpressions = true;
                barcode.ShowText = false;
                barcode.Name = E_INVOICE_QR_CODE_KEY;
                // Only receipts use the capped content width; other templates always get a square
                // of MaxWidth millimetres.
                barcode.Width = isReceipt ? printableArea : Config.Instance.MaxWidth * Units.Millimeters;
                barcode.Height = isReceipt ? printableArea : Config.Instance.MaxWidth * Units.Millimeters;

                //add band with qr code to report
                if (addQrCodeobject)
                {
                    reportObjectContainer.Objects.Add(barcode);

                    if (!isReceipt)
                    {
                        barcode.ZOrder = 0;
                    }
                }

                if (isReceipt)
                {
                    page.Bands.Add(reportObjectContainer);

                    if (Config.Instance.PrintDocumentTitle)
                    {
                        AddSimplifiedTaxInvoiceTitle(page);
                    }
                }
                else if (addQrCodeobject && Config.Instance.QrCodePosition == QrCodePosition.Bottom)
                {
                    // With Top position the barcode already sits in ReportTitle, so no band is
                    // attached there. When the object is not added, the new ChildBand stays
                    // unused.
                    page.ReportSummary.AddChild(reportObjectContainer);
                }

            }
        }

        /// <summary>
        /// Puts a bold, centred text object with a bottom border, bound to the title parameter,
        /// into a new ChildBand after the band named CompanyDetailsChildBand. If no such band
        /// exists nothing changes. Exceptions are logged and not rethrown, so the report still
        /// loads.
        /// </summary>
        private void AddSimplifiedTaxInvoiceTitle(ReportPage page)
        {
            try
            {
                var companyDetailsChildBand = GetCompanyDetailsChildBand(page.ReportTitle.Child);

                if (companyDetailsChildBand != null)
                {
                    var nextChild = companyDetailsChildBand.Child;
                    var newChild = new ChildBand() { CanGrow = true, CanShrink = true };

                    var titleTextObject = new TextObject()
                    {
                        Name = E_INVOICE_TITLE_KEY,
                        Text = $"[{E_INVOICE_TITLE_PARAMETER_NAME}]",
                        Dock = System.Windows.Forms.DockStyle.Fill,
                        Font = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                        RightToLeft = Brinevex.Common.Text.TranslationService.IsRightToLeft,
                        HorzAlign = FastReport.HorzAlign.Center,
                        Padding = new System.Windows.Forms.Padding(2),
                        CanGrow = true,
                        CanShrink = true,
                        Left = 0,
                        Top = 0
                    };

                    titleTextObject.Border.BottomLine.Color = System.Drawing.Color.Black;
                    titleTextObject.Border.BottomLine.Width = 1;
                    titleTextObject.Border.Lines = FastReport.BorderLines.Bottom;
                    titleTextObject.Border.BottomLine.Style = FastReport.LineStyle.Solid;

                    newChild.AddChild(titleTextObject);

                    // The successor saved earlier keeps the chain whole: company details, then the
                    // new title band, then the band that followed before.
                    companyDetailsChildBand.Child = newChild;
                    newChild.Child = nextChild;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Follows Child links recursively and returns the first band named
        /// CompanyDetailsChildBand, using a case-sensitive comparison. Returns null when the chain
        /// ends without a match.
        /// </summary>
        private ChildBand GetCompanyDetailsChildBand(ChildBand child)
        {
            if (child != null)
            {
                if (child.Name.Equals(COMPANY_DETAILS_CHILD_BAND_NAME))
                {
                    return child;
                }
                else
                {
                    return GetCompanyDetailsChildBand(child.Child);
                }
            }

            return null;
        }

        private void OnBeforePrintReceipt(BeforePrintPayload e)
        {
            if (e.Document != null)
            {
                var barcode = e.Report.FindObject(E_INVOICE_QR_CODE_KEY) as FastReport.Barcode.BarcodeObject;

                if (barcode != null)
                {
                    var company = BrinevexContainer.Resolve<ICompanyService>().GetCompany();

                    var companyName = new TagedValue(1, company.Name ?? string.Empty);
                    
                    // Tags 1 to 5 hold the company name, tax number, creation time, total and tax
                    // (total minus total before tax). For example, a Total of 115 and a
                    // TotalBeforeTax of 100 give "115" and "15".
                    var value = UseTlvLibFor(new[]
                    {
                        companyName,
                        new TagedValue(2, company.TaxNumber ?? string.Empty),
                        new TagedValue(3, e.Document.DateCreated.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)),
                        new TagedValue(4, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:R}", Convert.ToDouble(e.Document.Total))),
                        new TagedValue(5, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:R}", Convert.ToDouble(e.Document.Total - e.Document.TotalBeforeTax)))
                    });

                    //Max length of EC level L QR is 2493 if input is binary, 195 for ksa
                    //so just to be save 128B and 500B are used.
                    bool validQrCode = (value.Length <= 500) && !(companyName.Value.Length > 128);

                    // The company name check counts UTF-8 bytes, so 70 Arabic letters at two bytes
                    // each fail it. An invalid code is hidden, but the parameter is still set.
                    barcode.Visible = validQrCode;

                    if (!validQrCode)
                    {
                        logger.Error($"Invalid qr code! Company name length: {companyName.Value.Length}. QR code value length: {value.Length}");

                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(Brinevex.Common.Text.TranslationService.GetTranslation("EInvoice.Error.Invalid"), NotificationMessageType.Error));
                    }

                    e.Parameters.Add(E_INVOICE_QR_CODE_PARAMETER_NAME, value);

                    // The handler removes itself on the final pass, so each print subscribes it
                    // again.
                    barcode.BeforePrint += OnBarcodeBeforePrint;

                    if (Config.Instance.PrintDocumentTitle)
                    {
                        var titleTextObject = (e.Report.FindObject(E_INVOICE_TITLE_KEY) as TextObject);
                        if (titleTextObject != null)
                        {
                            // Any type code other than 200, including 220 or none, selects the
                            // Refund key. The title object is added by this module only to
                            // receipts.
                            var resourceKey = $"EInvoice.{(SALES_DOCUMENT_TYPE_CODE.Equals(e.Document.DocumentType?.Code) ? "SimplifiedTaxInvoice" : "Refund")}.Title";

                            e.Parameters.Add(E_INVOICE_TITLE_PARAMETER_NAME, Brinevex.Common.Text.TranslationService.GetTranslation(resourceKey));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the engine's final pass: it unsubscribes and centres the barcode within the
        /// content width. For example, 80 mm paper, 4 mm margins and a 40 mm barcode give Left = 36
        /// - 20 = 16 mm in report units.
        /// </summary>
        private void OnBarcodeBeforePrint(object sender, EventArgs e)
        {
            var barcode = (sender as FastReport.Barcode.BarcodeObject);

            var page = ((barcode.Parent as FastReport.BandBase).Page as ReportPage);

            if (page.Report.Engine.FinalPass)
            {
                barcode.BeforePrint -= OnBarcodeBeforePrint;

                barcode.Left = (((page.PaperWidth - page.RightMargin - page.LeftMargin) * Units.Millimeters) / 2) - (barcode.Width / 2);
            }
        }

        /// <summary>
        /// Writes each tagged value in input order as a tag-length-value record into one stream,
        /// then returns all the bytes as Base64.
        /// </summary>
        private static string UseTlvLibFor(IEnumerable<TagedValue> input)
        {
            using (var stream = new MemoryStream())
            {
                input.ToList().ForEach(tlv =>
                {
                    TlvEncoding.WriteTlv(stream, tlv.Tag, tlv.Value);
                });

                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Stores the text as UTF-8 bytes, so Value.Length counts bytes and not characters.
        /// </summary>
        public class TagedValue
        {
            public TagedValue(uint tag, string value)
            {
                Tag = tag;
                Value = Encoding.UTF8.GetBytes(value);
            }

            public uint Tag { get; set; }
            public byte[] Value { get; set; }
        }
    }
}
