// Stand-in for FastReport's report parameter: a named value in the report's dictionary.
namespace FastReport.Data
{
    public class Parameter : Base
    {
        public object Value { get; set; }
    }
}
