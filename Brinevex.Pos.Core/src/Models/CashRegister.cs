using Brinevex.Pos.Core.Validation.Attributes;
using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Represents an entity CashRegister.
    /// </summary>
    [LanguageKeyPrefix("CashRegisters.CashRegister")]
    public class CashRegister
    {
        /// <summary>
        /// Gets or sets the unique identifier. In the case of sqlite database it's typeof(long). In the case of SqlServer database it's typeof(int).
        /// </summary>
        public virtual object Id { get; set; }
        /// <summary>
        /// Limits Name to 50 characters for validation. The attribute is placed before the summary
        /// comment.
        /// </summary>
        [MaxLength(50)]
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public String Name { get; set; }

        public override string ToString()
        {
            // Shows the name, or the type name when the name is null.
            return this.Name ?? base.ToString();
        }
    }
}
