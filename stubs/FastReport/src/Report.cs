// Stand-in for FastReport's Report: keeps the template text, the pages, the registered data and
// the parameters; preparing, showing, printing and exporting render nothing.
using FastReport.Export;
using FastReport.Preview;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace FastReport
{
    public class Report : Base, IDisposable
    {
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
        /// Keeps the text as it is; the stand-in does not read the template format, so a loaded
        /// report has one empty page. Registered data and parameters stay.
        /// </summary>
        public void LoadFromString(string text)
        {
            this.text = text;
            Pages.Clear();
            Pages.Add(new ReportPage());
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
