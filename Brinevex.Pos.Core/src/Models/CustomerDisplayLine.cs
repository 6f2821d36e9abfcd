namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A customer display line: Left is aligned to the start, Right to the end of the line.
    /// </summary>
    public class CustomerDisplayLine
    {
        public CustomerDisplayLine(string left, string right)
        {
            Left = left;
            Right = right;
        }

        public string Left { get; }

        public string Right { get; }
    }
}
