// Stand-in for FastReport's PrintSettings: printer, copies and whether the print dialog shows.
namespace FastReport
{
    public class PrintSettings
    {
        public string Printer { get; set; }

        public int Copies { get; set; } = 1;

        public bool ShowDialog { get; set; } = true;
    }
}
