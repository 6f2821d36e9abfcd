// Stand-in for FastReport's Excel (xlsx) export filter.
namespace FastReport.Export.OoXML
{
    public class Excel2007Export : ExportBase
    {
        public bool Seamless { get; set; }
    }
}
