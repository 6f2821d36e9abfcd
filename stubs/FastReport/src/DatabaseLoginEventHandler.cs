// Stand-in for FastReport's DatabaseLoginEventHandler: handles a report's login to a database.
namespace FastReport
{
    public delegate void DatabaseLoginEventHandler(object sender, DatabaseLoginEventArgs e);
}
