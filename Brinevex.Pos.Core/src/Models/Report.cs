namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A report the user can pick: its template file and display name.
    /// </summary>
    public class Report
    {
        public string FileName { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? FileName ?? base.ToString();
        }
    }
}
