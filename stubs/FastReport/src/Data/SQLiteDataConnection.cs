// Stand-in for FastReport's SQLite data connection type, which a template may name.
namespace FastReport.Data
{
    public class SQLiteDataConnection
    {
    }
}
