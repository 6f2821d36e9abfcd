using System;

namespace  Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Represents an entity Country.
    /// </summary>
    public class Country : IDisposable
    {
        /// <summary>
        /// Gets or sets the unique identifier. In the case of sqlite database it's typeof(long). In the case of SqlServer database it's typeof(int).
        /// </summary>
        public object Id { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        //
        // Summary:
        //     Performs application-defined tasks associated with freeing, releasing, or resetting
        //     unmanaged resources.
        public void Dispose()
        {
            // Nothing is released. This only suppresses finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Falls back to the type name when Name is null.
            return this.Name ?? base.ToString();
        }
    }
}
