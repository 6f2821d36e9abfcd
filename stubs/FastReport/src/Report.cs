// Stand-in for FastReport's Report: keeps the template text, the pages with the bands and objects
// that the template declares, the registered data and the parameters; preparing, showing, printing
// and exporting render nothing.
using FastReport.Barcode;
using FastReport.Export;
using FastReport.Preview;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FastReport
{
    public class Report : Base, IDisposable
    {
        private static readonly Type[] ObjectTypes = { typeof(DataBand), typeof(ChildBand), typeof(TextObject), typeof(BarcodeObject) };

        private string text;

        public Report()
        {
            Pages = new ChildCollection<ReportPage>(this);
            Dictionary = new Dictionary { Parent = this };
        }

        public string FileName { get; set; }

        public ChildCollection<ReportPage> Pages { get; }

        public Dictionary Dictionary { get; }

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        public ReportInfo ReportInfo { get; } = new ReportInfo();

        public ReportEngine Engine { get; } = new ReportEngine();

        public PreviewControl Preview { get; set; }

        public event EventHandler FinishReport;

        public override List<Base> ChildObjects => Pages.Cast<Base>().Append(Dictionary).ToList();

        public static Report FromFile(string fileName)
        {
            var report = new Report();
            report.Load(fileName);
            return report;
        }

        public static Report FromString(string text)
        {
            var report = new Report();
            report.LoadFromString(text);
            return report;
        }

        public void Load(string fileName)
        {
            LoadFromString(File.ReadAllText(fileName));
            FileName = fileName;
        }

        /// <summary>
        /// Keeps the text as it is and reads the report's pages from it (FastReport's XML format).
        /// Registered data and parameters stay.
        /// </summary>
        public void LoadFromString(string text)
        {
            this.text = text;
            Pages.Clear();

            foreach (var element in XElement.Parse(text).Elements(nameof(ReportPage)))
            {
                var page = new ReportPage();
                Read(element, page);
                Pages.Add(page);
            }
        }

        /// <summary>
        /// Gives the object its name and the objects that its element holds: on a page the fixed
        /// bands (ReportTitleBand, PageHeaderBand, ColumnHeaderBand, ReportSummaryBand,
        /// ColumnFooterBand, PageFooterBand) and the data bands, in a band its child band and its
        /// text and barcode objects. A data band keeps the name of its data source; other elements
        /// and attributes are left out.
        /// </summary>
        private static void Read(XElement element, Base obj)
        {
            obj.Name = (string)element.Attribute("Name");

            if (obj is DataBand dataBand)
            {
                dataBand.DataSourceName = (string)element.Attribute("DataSource");
            }

            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                var fixedBand = obj is ReportPage && name.EndsWith("Band") ? typeof(ReportPage).GetProperty(name.Remove(name.Length - 4), typeof(BandBase)) : null;
                var type = fixedBand != null ? typeof(BandBase) : ObjectTypes.FirstOrDefault(x => x.Name == name && (obj is BandBase || x == typeof(DataBand)));

                if (type == null)
                {
                    continue;
                }

                var item = (Base)Activator.CreateInstance(type);
                Read(child, item);

                if (fixedBand != null)
                {
                    fixedBand.SetValue(obj, item);
                }
                else if (obj is ReportPage page)
                {
                    page.Bands.Add((BandBase)item);
                }
                else
                {
                    ((BandBase)obj).AddChild(item);
                }
            }
        }

        public string SaveToString()
        {
            return text;
        }

        /// <summary>
        /// Each table of the set becomes a data source named after the table.
        /// </summary>
        public void RegisterData(DataSet data)
        {
            foreach (DataTable table in data.Tables)
            {
                Dictionary.RegisterData(table, table.TableName);
            }
        }

        public void RegisterData(DataSet data, string name)
        {
            RegisterData(data);
        }

        public void RegisterData(DataTable data, string name)
        {
            Dictionary.RegisterData(data, name);
        }

        public void SetParameterValue(string complexName, object value)
        {
            Dictionary.SetParameterValue(complexName, value);
        }

        public override void RemoveChild(Base child)
        {
            Pages.Remove(child as ReportPage);
        }

        /// <summary>
        /// Runs a single, final pass that renders nothing, then raises FinishReport.
        /// </summary>
        public bool Prepare()
        {
            Engine.FinalPass = true;
            FinishReport?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Show()
        {
            Prepare();
        }

        public void Print()
        {
            Prepare();
        }

        /// <summary>
        /// Writes nothing: the stand-in has no rendered pages to export.
        /// </summary>
        public void Export(ExportBase export, string fileName)
        {
        }

        public void Dispose()
        {
        }
    }
}
