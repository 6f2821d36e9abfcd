/*
 * Checks the string properties of T against MaxLength limits, which the static constructor gathers
 * by reflection once per T. Each rule is keyed by a property name or a dotted Path, and validation
 * reads the value by walking that path, so a null value passes. The single-object Validate stops
 * at the first violation and fills one result with translated text. The sequence overload yields a
 * result for every violation on every item.
 */
namespace Brinevex.Pos.Core.Validation
{
    using System;
    using System.Reflection;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Brinevex.Modularity;
    using Brinevex.Pos.Core;
    using Models;
    using Attributes;
    using Brinevex.Common.Text;

    public abstract class AttributeValidator<T> : IModelValidator<T>
    {
        /// <summary>
        /// Rules keyed by property name or MaxLength Path. The table is filled once per closed T
        /// and only read afterwards.
        /// </summary>
        private static Dictionary<string, ValidationRules> maxLengthAttributes;

        private class ValidationRules
        {
            public ValidationRules(int length, string languageKey)
            {
                Length = length;
                LanguageKey = languageKey;
            }
            public int Length { get; set; }
            public string LanguageKey { get; set; }
        }

        static AttributeValidator()
        {
            maxLengthAttributes = new Dictionary<string, ValidationRules>();

            // Inherit is true, so a LanguageKeyPrefix on a base class also counts. The prefix is
            // null when no such attribute is present.
            var languageKeyPrefix = (typeof(T).GetCustomAttributes(typeof(LanguageKeyPrefixAttribute), true).FirstOrDefault() as LanguageKeyPrefixAttribute)?.Value;

            foreach (var property in typeof(T).GetProperties())
            {
                foreach (MaxLengthAttribute item in property.GetCustomAttributes(typeof(MaxLengthAttribute), true))
                {
                    // Add throws on a duplicate key, so two attributes on one property without
                    // distinct Paths make type initialization fail. The language key is the
                    // explicit LanguageKey, otherwise prefix + "." + property name. For example,
                    // prefix Customer and property Name give Customer.Name. With neither, the key
                    // is null.
                    maxLengthAttributes.Add(item.Path ?? property.Name, 
                        new ValidationRules(item.Length,
                            item.LanguageKey ??
                            (!string.IsNullOrEmpty(languageKeyPrefix) ? languageKeyPrefix + "." + property.Name : null)));
                }
            }
        }

        /// <summary>
        /// Walks a dotted path recursively. For example, Address.City.Name reads Address first and
        /// then resolves City.Name on that value. A property name that does not exist gives null,
        /// and a null src or propName throws.
        /// </summary>
        private static object GetPropertyValue(object src, string propName)
        {
            if (src == null) throw new ArgumentException("Value cannot be null.", "src");
            if (propName == null) throw new ArgumentException("Value cannot be null.", "propName");

            if (propName.Contains("."))
            {
                // A split count of 2 keeps the rest of the path whole for the recursive call.
                var pathParts = propName.Split(new char[] { '.' }, 2);
                // A null intermediate value gives null, which counts as passing.
                var parent = GetPropertyValue(src, pathParts[0]);
                return parent == null ? null : GetPropertyValue(parent, pathParts[1]);
            }
            else
            {
                // The lookup uses the runtime type, so properties declared only on derived types
                // are still found.
                var prop = src.GetType().GetProperty(propName);

                return prop == null ? null : prop.GetValue(src, null);
            }
        }

        /// <summary>
        /// Never optional, so ModelValidator runs these validators first and their failures get
        /// CanIgnore false.
        /// </summary>
        public bool IsOptional => false;

        public virtual void Initialize()
        {
        }

        public virtual ValidationResult Validate(T input)
        {
            // The result starts valid and is changed only when a limit is exceeded.
            var result = new ValidationResult(true);

            foreach (var item in maxLengthAttributes)
            {
                // A value that is not a string becomes null through the as cast, so only strings
                // are length-checked.
                var val = AttributeValidator<T>.GetPropertyValue(input, item.Key)
                    as string;

                // This is a lifted int?. When the value is null, the comparison below is false and
                // the property passes.
                var length = val?.Length;

                // Null check
                if (length > item.Value.Length)
                {
                    // The label is the translated LanguageKey when one exists, otherwise the raw
                    // property name or path.
                    var itemName = string.IsNullOrEmpty(item.Value.LanguageKey) ? item.Key : TranslationService.GetTranslation(item.Value.LanguageKey);

                    result.IsValid = false;
                    result.Data = input;
                    result.Error = TranslationService.GetTranslation("Validations.MaxLength.Error");
                    // The translated format string receives the label and then the limit as its
                    // arguments.
                    result.Message = string.Format(TranslationService.GetTranslation("Validations.MaxLength.Error.Message"), itemName, item.Value.Length);

                    // Stops here, so the returned result describes at most one property.
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs lazily and does nothing until enumerated. Items without violations yield nothing,
        /// so an empty sequence means everything passed.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(IEnumerable<T> input)
        {
            var result = new ValidationResult(true);

            // Translated once and shared by every yielded result.
            var error = TranslationService.GetTranslation("Validations.MaxLength.Error");

            foreach (var obj in input)
            {
                foreach (var item in maxLengthAttributes)
                {
                    var val = AttributeValidator<T>.GetPropertyValue(obj, item.Key)
                        as string;

                    var length = val?.Length;

                    // Null check
                    if (length > item.Value.Length)
                    {
                        var itemName = string.IsNullOrEmpty(item.Value.LanguageKey) ? item.Key : TranslationService.GetTranslation(item.Value.LanguageKey);

                        result = new ValidationResult(true);
                        result.IsValid = false;
                        result.Data = obj;
                        result.Error = error;
                        result.Message = string.Format(TranslationService.GetTranslation("Validations.MaxLength.Error.Message"), itemName, item.Value.Length);

                        // Each violation is yielded as its own result instance.
                        yield return result;
                    }
                }
            }
        }
    }
}
