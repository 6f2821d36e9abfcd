/// <summary>
/// The strings that this part's code hides behind numbers. The first commit holds no table of them
/// and none is decoded: each number stands for its string as a mark of its own ("#" and the
/// number), so the messages, names and keys that they hold are not there, and comparisons between
/// two of them still tell them apart.
/// </summary>
internal static class i
{
    internal static string a(int id)
    {
        return "#" + id;
    }
}
