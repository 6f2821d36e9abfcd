/*
 * Runs every IModelValidator<T> from the container against models and caches the validator list
 * per T. Required validators run before optional ones. The first failure wins, and its CanIgnore
 * shows whether an optional validator produced it. ValidateMany applies the same check to each
 * item and returns the first failing item's result.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Validation
{
    public static class ModelValidator
    {
        private static Dictionary<Type, object> validatorsDictionary = new Dictionary<Type, object>();

        /// <summary>
        /// This is an iterator, so the cache is filled on first enumeration, not at the call.
        /// </summary>
        private static IEnumerable<IModelValidator<T>> GetValidatorsFor<T>()
        {
            if (!validatorsDictionary.ContainsKey(typeof(T)))
            {
                // OrderBy is stable, so container order is kept within the required group and
                // within the optional group. ToList stores a List, which the cast below relies on.
                validatorsDictionary.Add(typeof(T),
                     BrinevexContainer.Resolve<ItemsLocator>().GetItems<IModelValidator<T>>().OrderBy(x => x.IsOptional ? 1 : 0).ToList());
            }

            foreach (IModelValidator<T> item in (List<IModelValidator<T>>)validatorsDictionary[typeof(T)])
            {
                yield return item;
            }
        }

        private static ValidationResult GetValidationResult<T>(T obj, IEnumerable<IModelValidator<T>> validators)
        {
            foreach (IModelValidator<T> validator in validators)
            {
                var result = validator.Validate(obj);

                if (!result.IsValid)
                {
                    result.CanIgnore = validator.IsOptional;

                    return result;
                }
            }

            // Reached when there are no validators or all of them passed.
            return new ValidationResult(true);
        }

        public static ValidationResult Validate<T>(T obj)
        {
            return GetValidationResult(obj, GetValidatorsFor<T>());
        }

        public static ValidationResult ValidateMany<T>(IEnumerable<T> list)
        {
            var validators = GetValidatorsFor<T>();

            foreach (T item in list)
            {
                var result = GetValidationResult(item, validators);

                if (!result.IsValid)
                {
                    return result;
                }
            }

            return new ValidationResult(true);
        }
    }

}
