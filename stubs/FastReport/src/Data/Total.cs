// Stand-in for FastReport's Total: a named aggregate in the report's dictionary.
namespace FastReport.Data
{
    public class Total : Base
    {
        public string Expression { get; set; }
    }
}
