/*
 * Hosts a FastReport preview for either a report loaded and prepared from a PrintPayload or a
 * report prepared elsewhere. The private constructor themes the preview and syncs its zoom with
 * the slider; each public constructor then fills Report and shows it in the preview. Database
 * logins raised while showing are answered with a connection string. The zoom buttons, slider,
 * mouse wheel and percentage text stay consistent through a pair of inverse mappings between
 * slider value and zoom factor.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using FastReport;
using System;
using System.Reflection;
using System.Windows.Controls;

namespace Brinevex.Pos.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview
    {
        public Report Report { get; private set; }

        /// <summary>
        /// Set only by the payload constructor, so it stays null for previews built from a ready
        /// Report.
        /// </summary>
        private PrintPayload payload;

        private PrintPreview()
        {
            InitializeComponent();

            if (ApplicationData.Instance.ColorScheme == ColorScheme.Dark)
            {
                try
                {
                    // The resource is a WPF color and must be converted to a System.Drawing color
                    // for the preview control. A missing or wrongly typed resource throws and
                    // falls back to opaque dark grey 37,37,37.
                    var background = (System.Windows.Media.Color)System.Windows.Application.Current.Resources["BackgroundDarkColor"];
                    preview.BackColor = System.Drawing.Color.FromArgb(background.A, background.R, background.G, background.B);
                }
                catch
                {
                    preview.BackColor = System.Drawing.Color.FromArgb(255, 37, 37, 37);
                }
            }
            else
            {
                preview.UIStyle = FastReport.Utils.UIStyle.Office2013;
                preview.BackColor = System.Drawing.Color.Gainsboro;
            }

            // Applies the slider's initial value to the preview zoom and the percentage text
            // before any report is shown.
            SetZoomValue();
        }

        public PrintPreview(PrintPayload payload)
            : this()
        {
            this.payload = payload;

            PrepareReport(payload);
        }

        public PrintPreview(Report report)
            : this()
        {
            ShowPreparedReport(report);
        }

        private void ShowPreparedReport(Report report)
        {
            Report = report;
            // Binding the report to this window's preview control makes Show render it here.
            report.Preview = preview;

            EnvironmentSettings environmentSettings = new EnvironmentSettings();
            environmentSettings.ReportSettings.ShowProgress = false;

            // A payload connection string takes precedence over the reporting service's, and an
            // empty result leaves the login's connection string unchanged. This method is reached
            // only from the Report constructor, where payload is null, so there the service value
            // is used.
            DatabaseLoginEventHandler loginHandler = (sender, e) =>
            {
                // try to use provided connection string first 
                var connectionString = payload?.ConnectionString ?? BrinevexContainer.Resolve<IReportingService>().GetConnectionString();

                if (!string.IsNullOrEmpty(connectionString))
                {
                    e.ConnectionString = connectionString;
                }
            };

            // The handler is attached only for the duration of Show and removed right after, which
            // limits it to this rendering.
            environmentSettings.DatabaseLogin += loginHandler;
            report.Show();
            environmentSettings.DatabaseLogin -= loginHandler;
        }

        private void PrepareReport(PrintPayload payload)
        {
            EnvironmentSettings environmentSettings = new EnvironmentSettings();

            Report = new Report();

            // Only the payload's connection string is used here, with no fallback to the reporting
            // service.
            DatabaseLoginEventHandler loginHandler = (sender, e) =>
            {
                if (!string.IsNullOrEmpty(payload.ConnectionString))
                {
                    e.ConnectionString = payload.ConnectionString;
                }
            };

            environmentSettings.DatabaseLogin += loginHandler;
            environmentSettings.ReportSettings.ShowProgress = false;

            Report.Load(payload.FileName);

            // Subscribers receive the freshly loaded report; if HasChanges is set once they
            // return, FastReportExtension.Reload runs before translations are registered.
            LoadedReportPayload loadedReport = new LoadedReportPayload(payload.FileName, Report);
            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Publish(loadedReport);

            if (loadedReport.HasChanges)
                FastReportExtension.Reload(Report);

            FastReportExtension.RegisterTranslationData(Report);

            // Raised before the payload parameters are applied, so if a subscriber and
            // payload.Parameters both set the same parameter, the payload value is the one the
            // report keeps.
            EventAggregator.Instance.GetEvent<BeforePrintEvent>().Publish(new BeforePrintPayload
            {
                Document = payload.Document,
                Parameters = payload.Parameters,
                Report = Report
            });

            if (payload.Parameters != null)
            {
                foreach (var item in payload.Parameters)
                {
                    Report.SetParameterValue(item.Key, item.Value);
                }
            }

            // set font
            FastReportExtension.SetFont(Report);
            FastReportExtension.SetSignature(Report);

            // Parameters, font and signature are all in place before the report is bound to the
            // preview and shown.
            Report.Preview = preview;

            Report.Show();

            environmentSettings.DatabaseLogin -= loginHandler;

            // FileName is replaced only after Show, so loading used payload.FileName and the
            // report afterwards carries payload.ReportName as its FileName.
            if (payload.ReportName != null)
                Report.FileName = payload.ReportName;
        }

        private void OnZoomIn(object sender, System.Windows.RoutedEventArgs e)
        {
            // Zooming is refused at the slider's bounds, so the preview never leaves the range the
            // slider can represent.
            if (slider.Value < slider.Maximum)
            {
                preview.ZoomIn();

                SetSliderValue();
            }
        }

        private void OnZoomOut(object sender, System.Windows.RoutedEventArgs e)
        {
            if (slider.Value > slider.Minimum)
            {
                preview.ZoomOut();

                SetSliderValue();
            }
        }

        private void OnZoomRestore(object sender, System.Windows.RoutedEventArgs e)
        {
            preview.ZoomWholePage();
            SetSliderValue();
        }

        private void OnZoomPageWidth(object sender, System.Windows.RoutedEventArgs e)
        {
            preview.ZoomPageWidth();
            SetSliderValue();
        }

        private void SetSliderValue()
        {
            // This is the inverse of SetZoomValue. Zoom 1 maps to slider 5, zoom below 1 scales
            // linearly (0.5 gives 2.5), and above 1 each whole zoom step adds one slider unit (2
            // gives 6).
            if (preview.Zoom == 1)
            {
                slider.Value = 5;
            }
            else if (preview.Zoom < 1)
            {
                slider.Value = (float)Convert.ToDouble((preview.Zoom * 5d));
            }
            else
            {
                slider.Value = (float)Convert.ToDouble(5d + (preview.Zoom - 1d));
            }

            UpdatePercentsText();
        }

        private void OnZoomDefault(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only moves the slider; the preview reaches 100% through OnSliderValueChanged calling
            // SetZoomValue.
            slider.Value = 5;
        }

        private void SetZoomValue()
        {
            // Slider 5 means 100%. Below it the zoom is slider/5 (2.5 gives 0.5); above it the
            // zoom is 1 plus the excess (7 gives 3, shown as 300%).
            if (slider.Value == 5)
            {
                preview.Zoom = 1;
            }
            else if (slider.Value < 5)
            {
                preview.Zoom = (float)Convert.ToDouble((slider.Value / 5));
            }
            else
            {
                preview.Zoom = (float)Convert.ToDouble(1 + (slider.Value - 5));
            }

            UpdatePercentsText();
        }

        private void UpdatePercentsText()
        {
            // Rounded to a whole percent by Convert.ToInt32, so zoom 1.5 shows 150%.
            txtZoomPercent.Text = $"{Convert.ToInt32(preview.Zoom * 100d)}%";
        }

        private void OnSliderValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            SetZoomValue();
        }

        private void OnPreviewMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only with Ctrl held is the slider resynced from the preview's current zoom after a
            // wheel event.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                SetSliderValue();
            }
        }

        public void Reload()
        {
            // Refreshes the current preview without replacing Report.
            preview.RefreshReport();
        }

        public void Reload(Report report)
        {
            // Replaces Report and shows it; unlike the constructors, it sets up no preview binding
            // or login handler.
            Report = report;
            Report.Show();
        }
    }
}
