/*
 * Serializable settings model for the email reporting module, bound to Config.xml by its
 * Configuration attribute and shared elsewhere through Config.Instance. Report1, Report2 and
 * Recepient_Obsolete accept values from older XML elements. Their ShouldSerialize methods return
 * false, so only Reports and Recipient are written back. Subject and Message are kept as plain
 * strings but pass through CDATA wrapper properties, so their text is stored as literal XML
 * content. ReportScheduler and LicenseExpirationNotifier read these values to choose the schedule,
 * the recipient and which license warnings to hide.
 */
namespace Brinevex.Pos.Email.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using Core;

    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        /// <summary>
        /// Starts as an empty list so AddReport can call Contains before any XML has been read.
        /// </summary>
        private List<string> reportList = new List<string>();
        /// <summary>
        /// PDF and Excel export default to on, and stay on when the XML omits these elements.
        /// </summary>
        private bool exportPdfEnabled = true;
        private bool exportExcelEnabled = true;
        /// <summary>
        /// Interval is in minutes; ReportScheduler turns the default 60 into a 3,600,000 ms timer.
        /// </summary>
        private int intervalMinutes = 60;

        /// <summary>
        /// When enabled, ReportScheduler subscribes to the day-closed event and sends a report for
        /// each closed day.
        /// </summary>
        [XmlElement("ZReport")]
        public bool IsZReportEnabled { get; set; }

        [XmlElement("XReport")]
        public bool IsXReportEnabled { get; set; }

        /// <summary>
        /// The getter always returns null and the setter merges into Reports, so this only carries
        /// data from the XML into the list.
        /// </summary>
        public string Report1
        {
            get
            {
                return (string)null;
            }
            set
            {
                this.AddReport(value);
            }
        }

        public string Report2
        {
            get
            {
                return (string)null;
            }
            set
            {
                this.AddReport(value);
            }
        }

        /// <summary>
        /// Written as a Reports array of Report items; the setter replaces the whole list rather
        /// than merging into it.
        /// </summary>
        [XmlArrayItem("Report")]
        public List<string> Reports
        {
            get
            {
                return this.reportList;
            }
            set
            {
                this.reportList = value;
            }
        }

        public bool ExportPdf
        {
            get
            {
                return this.exportPdfEnabled;
            }
            set
            {
                this.exportPdfEnabled = value;
            }
        }

        public bool ExportExcel
        {
            get
            {
                return this.exportExcelEnabled;
            }
            set
            {
                this.exportExcelEnabled = value;
            }
        }

        public bool SendIfEmpty { get; set; }

        public bool IsRecurringSendEnabled { get; set; }

        /// <summary>
        /// A value of zero or less makes ReportScheduler log a warning and start no recurring
        /// timer.
        /// </summary>
        public int Interval
        {
            get
            {
                return this.intervalMinutes;
            }
            set
            {
                this.intervalMinutes = value;
            }
        }

        public DateTime BusinessHoursStart { get; set; }

        public DateTime BusinessHoursEnd { get; set; }

        public string Recipient { get; set; }

        /// <summary>
        /// Reads the older misspelled element into Recipient; it is never written out because
        /// ShouldSerializeRecepient_Obsolete returns false.
        /// </summary>
        [XmlElement("Recepient")]
        public string Recepient_Obsolete
        {
            get
            {
                return this.Recipient;
            }
            set
            {
                this.Recipient = value;
            }
        }

        [XmlIgnore]
        public string Subject { get; set; }

        /// <summary>
        /// The getter builds a throwaway XmlDocument only to create the CDATA node; the setter
        /// keeps just the node's text.
        /// </summary>
        [XmlElement("Subject")]
        public XmlCDataSection SubjectXmlCData
        {
            get
            {
                return new XmlDocument().CreateCDataSection(this.Subject);
            }
            set
            {
                this.Subject = value.Value;
            }
        }

        [XmlIgnore]
        public string Message { get; set; }

        [XmlElement("Message")]
        public XmlCDataSection MessageXmlCData
        {
            get
            {
                return new XmlDocument().CreateCDataSection(this.Message);
            }
            set
            {
                this.Message = value.Value;
            }
        }

        /// <summary>
        /// Grace-period warnings stay hidden while this time is at or after the local clock; null
        /// means they are never hidden.
        /// </summary>
        public DateTime? HideGracePeriodWarningUntil { get; set; }

        /// <summary>
        /// Suppresses both the expiration dialog and the expiring-soon warning in
        /// LicenseExpirationNotifier.
        /// </summary>
        public bool HideLicenseErrorMessage { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX methods and omits member X when they return false.
        /// </summary>
        public bool ShouldSerializeReport1()
        {
            return false;
        }

        public bool ShouldSerializeReport2()
        {
            return false;
        }

        public bool ShouldSerializeRecepient_Obsolete()
        {
            return false;
        }

        /// <summary>
        /// Ignores null and duplicate names: setting Report1 and Report2 both to "A" leaves Reports
        /// holding a single "A".
        /// </summary>
        private void AddReport(string value)
        {
            if (this.Reports.Contains(value) || value == null)
                return;
            this.Reports.Add(value);
        }
    }
}
