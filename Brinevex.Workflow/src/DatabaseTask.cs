using Brinevex.Common;

namespace Brinevex.Workflow
{
    /// <summary>
    /// Base for database tasks; the manager sets QueryType and Query from the task element.
    /// </summary>
    public abstract class DatabaseTask : Task
    {
        /// <summary>
        /// Gets or sets the type of the query.
        /// </summary>
        /// <value>The type of the query.</value>
        public QueryType QueryType { get; set; }
        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>The query.</value>
        public string Query { get; set; }
    }
}
