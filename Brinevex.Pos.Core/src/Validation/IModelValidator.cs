using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core.Validation
{
    /// <summary>
    /// Base interface for all model validators.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IModelValidator<T> : IPlugin
    {
        /// <summary>
        /// Validates provided item.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        ValidationResult Validate(T input);

        /// <summary>
        /// Validates provided collection of items.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        IEnumerable<ValidationResult> Validate(IEnumerable<T> input);

        /// <summary>
        /// Determines wether this validator can be skipped.
        /// </summary>
        bool IsOptional { get; }
    }
}
