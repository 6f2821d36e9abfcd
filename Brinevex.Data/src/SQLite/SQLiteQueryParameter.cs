namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// A named value for a SQLite statement; see <see cref="QueryParameter"/>.
    /// </summary>
    public class SQLiteQueryParameter : QueryParameter
    {
        public SQLiteQueryParameter(string name, object value) : base(name, value)
        {
        }

        public new static SQLiteQueryParameter[] Single(string name, object value)
        {
            return new[] { new SQLiteQueryParameter(name, value) };
        }
    }
}
