// Stand-in for FastReport's Report: keeps the pages with the bands and objects that the template
// declares, the data sources and totals of its dictionary, the registered data and the parameters,
// and saves them as a template again; preparing, showing, printing and exporting render nothing.
using FastReport.Barcode;
using FastReport.Data;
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
        private static readonly Type[] ObjectTypes = { typeof(DataBand), typeof(DataHeaderBand), typeof(ChildBand), typeof(TextObject), typeof(BarcodeObject) };

        private static readonly string[] FixedBands = { nameof(ReportPage.ReportTitle), nameof(ReportPage.PageHeader), nameof(ReportPage.ColumnHeader), nameof(ReportPage.ReportSummary), nameof(ReportPage.ColumnFooter), nameof(ReportPage.PageFooter) };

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
        /// Reads the report's dictionary and pages from the text (FastReport's XML format).
        /// Registered data and parameters stay.
        /// </summary>
        public void LoadFromString(string text)
        {
            var root = XElement.Parse(text);
            Pages.Clear();
            Dictionary.Read(root.Element(nameof(Dictionary)));

            foreach (var element in root.Elements(nameof(ReportPage)))
            {
                var page = new ReportPage();
                Read(element, page);
                Pages.Add(page);
            }
        }

        /// <summary>
        /// Gives the object its name and the objects that its element holds: on a page the fixed
        /// bands (ReportTitleBand, PageHeaderBand, ColumnHeaderBand, ReportSummaryBand,
        /// ColumnFooterBand, PageFooterBand), the data bands and the data header bands, in a band
        /// its child band and its text and barcode objects. A data band keeps the name of its data
        /// source, a text or barcode object its text; other elements and attributes are left out.
        /// </summary>
        private static void Read(XElement element, Base obj)
        {
            obj.Name = (string)element.Attribute("Name");

            if (obj is DataBand dataBand)
            {
                dataBand.DataSourceName = (string)element.Attribute("DataSource");
            }
            else if (obj is TextObject textObject)
            {
                textObject.Text = (string)element.Attribute("Text");
            }
            else if (obj is BarcodeObject barcode)
            {
                barcode.Text = (string)element.Attribute("Text");
            }

            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                var fixedBand = obj is ReportPage && name.EndsWith("Band") ? typeof(ReportPage).GetProperty(name.Remove(name.Length - 4), typeof(BandBase)) : null;
                var type = fixedBand != null ? typeof(BandBase) : ObjectTypes.FirstOrDefault(x => x.Name == name && (obj is BandBase || x == typeof(DataBand) || x == typeof(DataHeaderBand)));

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

        /// <summary>
        /// Writes what the report holds as its reader reads it back: the dictionary's data sources
        /// (with those a data band was given) and totals, then the pages with their bands and
        /// objects.
        /// </summary>
        public string SaveToString()
        {
            IEnumerable<Base> Below(Base obj) => obj.ChildObjects.SelectMany(x => Below(x).Prepend(x));
            var dataSources = Dictionary.ChildObjects.OfType<TableDataSource>().Concat(Below(this).OfType<DataBand>().Select(x => x.DataSource).Where(x => x != null));
            var dictionary = new XElement(nameof(Dictionary),
                dataSources.Select(x => x.Name).Distinct().Select(x => new XElement(nameof(TableDataSource), Attribute("Name", x))),
                Dictionary.ChildObjects.OfType<Total>().Select(x => new XElement(nameof(Total), Attribute("Name", x.Name), Attribute("Expression", x.Expression))));

            return new XElement(nameof(Report), dictionary, Pages.Select(x => Write(x, nameof(ReportPage)))).ToString();
        }

        /// <summary>
        /// The object's element with its name, a data band's data source, a text's or barcode's
        /// text, and the objects below it that the reader reads.
        /// </summary>
        private static XElement Write(Base obj, string elementName)
        {
            var element = new XElement(elementName, Attribute("Name", obj.Name));

            if (obj is DataBand dataBand)
            {
                element.Add(Attribute("DataSource", dataBand.DataSource?.Name ?? dataBand.DataSourceName));
            }
            else if (obj is TextObject textObject)
            {
                element.Add(Attribute("Text", textObject.Text));
            }
            else if (obj is BarcodeObject barcode)
            {
                element.Add(Attribute("Text", barcode.Text));
            }

            if (obj is ReportPage page)
            {
                element.Add(FixedBands.Select(x => (Name: x, Band: (Base)typeof(ReportPage).GetProperty(x).GetValue(page))).Where(x => x.Band != null).Select(x => Write(x.Band, x.Name + "Band")));
                element.Add(page.Bands.Where(x => ObjectTypes.Contains(x.GetType())).Select(x => Write(x, x.GetType().Name)));
            }
            else
            {
                element.Add(obj.ChildObjects.Where(x => ObjectTypes.Contains(x.GetType())).Select(x => Write(x, x.GetType().Name)));
            }

            return element;
        }

        /// <summary>
        /// No attribute for a value not set, so that it reads back as not set.
        /// </summary>
        private static XAttribute Attribute(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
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
