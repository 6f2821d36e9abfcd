namespace Brinevex.Data
{
    /// <summary>
    /// A picture's bytes; typed as binary so that a missing picture is stored as a binary null.
    /// </summary>
    public class ImageQueryParameter : QueryParameter
    {
        public ImageQueryParameter(string name, byte[] value) : base(name, value)
        {
        }

        internal override System.Data.DbType? DbType => System.Data.DbType.Binary;
    }
}
