// Stand-in for FastReport's band columns: how many columns a data band prints its rows in.
namespace FastReport
{
    public class BandColumns
    {
        public int Count { get; set; }
    }
}
