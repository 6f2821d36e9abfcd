/*
 * Adds the second currency to the application. Initialize subscribes to report-loaded and
 * settings-changed events and merges the module's WPF resources into the application. A settings
 * change only drops CurrencyFormatter's cached culture. When the receipt template loads while dual
 * currency is enabled and the rate is not 1, a child band under the total header shows the total
 * divided by the rate, an optional exchange-rate band is added, and HasChanges is set to report
 * the outcome.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;

using Brinevex.Common.Logging;
using Brinevex.Common.Text;

using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;

using Brinevex.Pos.Core;
using Brinevex.Pos.Print;

using FastReport;
using FastReport.Format;

using System.Drawing;
using System.Windows;
using BorderStyle = FastReport.Border;
using CurrencyFormat = FastReport.Format.CurrencyFormat;
using FontStyle = System.Drawing.FontStyle;
using HorzAlign = FastReport.HorzAlign;
using VertAlign = FastReport.VertAlign;

namespace Brinevex.Pos.DualCurrency
{
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.DualCurrency\Lang")]
    [Module(Name = "Brinevex.Pos.DualCurrency")]
    [MinVersion("1.43")]
    public class DualCurrencyModule : LocalizedModule
    {
        private static ILogger logger = LoggerFactory.GetLogger(typeof(DualCurrencyModule));

        /// <summary>
        /// Compared with the template's base name upper-cased, so receipt, Receipt and RECEIPT all
        /// match.
        /// </summary>
        private const string RECEIPT_FILE_NAME = "RECEIPT";

        public override void Initialize()
        {
            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Subscribe(OnReportLoaded);
            EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);

            // Application.Current must already exist when Initialize runs, because the dictionary
            // is added to its resources.
            var uri = new Uri("pack://application:,,,/Brinevex.Pos.DualCurrency;component/Themes/DualCurrencyResources.xaml", UriKind.RelativeOrAbsolute);
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        private void OnSettingsChanged(SettingsChangedPayload payload)
        {
            CurrencyFormatter.ClearCurrencyFormat();
        }

        private void OnReportLoaded(LoadedReportPayload payload)
        {
            // At Rate 1 both currencies are equal, so the template is left untouched and
            // HasChanges is not set on this path.
            if (!Configuration<Config>.Instance.IsEnabled || Configuration<Config>.Instance.Rate == 1)
            {
                return;
            }

            // Only the base name is checked, so a receipt in any folder, RTL ones included, is
            // handled.
            var templateName = Path.GetFileNameWithoutExtension(payload.FileName);

            if (!IsReceipt(templateName))
            {
                return;
            }

            UpdateReceiptTemplate(payload);
        }

        private static void UpdateReceiptTemplate(LoadedReportPayload payload)
        {
            logger.Info("Adding multi currency elements to receipt...");

            // If the first page is not a ReportPage or has no TotalDataHeader data header, a cast
            // gives null and the null dereference ends in the catch, which logs it and clears
            // HasChanges.
            try
            {
                var page = payload.Report.Pages[0] as ReportPage;
                // A folder named RTL in the template path is read as a right-to-left receipt; it
                // mirrors the label's dock and left position and sets its text direction.
                var isRightToLeft = payload.FileName.ToUpper().Contains(@"\RTL\");

                var totalBand = page.FindObject("TotalDataHeader") as DataHeaderBand;

                // The child prints right after the total header at the header's height, and its
                // dashed bottom line takes the place of the header border cleared below.
                var totalChild = new ChildBand
                {
                    Name = "DualCurrencyTotalChild",
                    CanGrow = true,
                    CanShrink = true,
                    Border = new BorderStyle()
                    {
                        Lines = BorderLines.Bottom,
                        Style = LineStyle.Dash
                    },
                    Height = totalBand.Height
                };

                // In LTR the label starts at 151.2 and docks right; in RTL it starts at 0 and
                // docks left. Its text prints "= " and then the expression result, e.g. "=
                // [[Document.Total] / 4]" at Rate 4. Invariant culture keeps the dot, so a rate of
                // 2.5 is never written 2,5, and GetCurrencyFormat formats the result.
                var totalInSecondCurrencyLabel = new TextObject
                {
                    Left = isRightToLeft ? 0 : 151.2f,
                    Width = 151.2f,
                    Dock = isRightToLeft ? System.Windows.Forms.DockStyle.Left : System.Windows.Forms.DockStyle.Right,
                    RightToLeft = isRightToLeft,

                    CanGrow = true,
                    CanShrink = true,
                    Text = "= [[Document.Total] / " + Configuration<Config>.Instance.Rate.ToString(CultureInfo.InvariantCulture) + "]",
                    Padding = new System.Windows.Forms.Padding(2, 0, 1, 0),
                    AutoWidth = true,
                    HorzAlign = HorzAlign.Right,
                    VertAlign = VertAlign.Center,
                    Font = new Font("Tahoma", 9, FontStyle.Bold),
                    AllowExpressions = true,
                    Format = GetCurrencyFormat()
                };

                totalChild.Objects.Add(totalInSecondCurrencyLabel);

                // The rate line goes in its own data band added to the page, not under the total.
                // It reads "<translated label>: 1 <second symbol> = 4 <local symbol>" for Rate 4.
                if (Configuration<Config>.Instance.PrintExchangeRateInReceipt)
                {
                    var exchangeRateBand = new DataBand();
                    exchangeRateBand.Name = "DualCurrencyExchangeRateBand";
                    exchangeRateBand.CanGrow = true;
                    exchangeRateBand.CanShrink = true;

                    exchangeRateBand.Objects.Add(new TextObject()
                    {
                        Text = TranslationService.GetTranslation("DualCurrency.Settings.ExchangeRate") + ": 1 " + Configuration<Config>.Instance.CurrencySymbol + " = " + Configuration<Config>.Instance.Rate.ToString(CultureInfo.InvariantCulture)
                            + " " + CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol,
                        Name = "DualCurrencyExchangeRateText",
                        RightToLeft = isRightToLeft,
                        Width = 302.4f,
                        Dock = System.Windows.Forms.DockStyle.Fill,
                        VertAlign = VertAlign.Center,
                        HorzAlign = HorzAlign.Center,

                        CanGrow = true,
                        CanShrink = true,
                        Font = new Font("Tahoma", 9),
                        Padding = new System.Windows.Forms.Padding(2, 0, 2, 4)
                    });

                    page.Bands.Add(exchangeRateBand);
                }

                // The header border is cleared so only the child's dashed line marks the end of
                // the total block; assigning Child attaches the new band.
                totalBand.Border.Lines = BorderLines.None;
                totalBand.Child = totalChild;

                // Reached only after every step above has succeeded.
                payload.HasChanges = true;
            }
            catch (System.Exception ex)
            {
                payload.HasChanges = false;
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Gives FastReport the settings CurrencyFormatter uses; UseLocale false makes it use these
        /// fields in place of its own locale, so receipt and screen totals share symbol,
        /// separators, patterns and digits.
        /// </summary>
        private static FormatBase GetCurrencyFormat()
        {
            var currencyFormat = new CurrencyFormat()
            {
                UseLocale = false,

                CurrencySymbol = Configuration<Config>.Instance.CurrencySymbol,
                DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator,
                GroupSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator,
                NegativePattern = Configuration<Config>.Instance.NegativePattern,
                PositivePattern = Configuration<Config>.Instance.PositivePattern,
                DecimalDigits = FormatProviderResolver.GetInstance().NumberOfDecimalPlacesDisplay
            };

            return currencyFormat;
        }

        private bool IsReceipt(string templateName)
        {
            // Invariant upper-casing keeps the match independent of the current culture.
            return RECEIPT_FILE_NAME == templateName.ToUpperInvariant();
        }
    }
}
