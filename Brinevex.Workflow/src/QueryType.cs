namespace Brinevex.Workflow
{
    /// <summary>
    /// Query type.
    /// </summary>
    public enum QueryType
    {
        /// <summary>
        /// Text query.
        /// </summary>
        Text,
        /// <summary>
        /// Stored procedure query.
        /// </summary>
        StoredProcedure
    }
}
