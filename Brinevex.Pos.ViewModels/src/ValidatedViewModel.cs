using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model whose <see cref="RequiredAttribute"/> properties are checked for the screen
    /// (IDataErrorInfo, bound with ValidatesOnDataErrors) and for IsValid.
    /// </summary>
    public abstract class ValidatedViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Message of the named property, or null when it passes or has no rule.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var property = GetType().GetProperty(columnName);

                return property == null ? null : Validate(property);
            }
        }

        /// <summary>
        /// Message of the first property that fails, or null when all pass.
        /// </summary>
        public string Error => GetType().GetProperties().Select(Validate).FirstOrDefault(x => x != null);

        public bool IsValid => Error == null;

        /// <summary>
        /// Names of properties that are required beside those marked with RequiredAttribute; a view
        /// model adds and removes them as its state changes.
        /// </summary>
        protected List<string> RequiredFields { get; } = new List<string>();

        private string Validate(PropertyInfo property)
        {
            if (!(property.IsDefined(typeof(RequiredAttribute), true) || RequiredFields.Contains(property.Name)) || property.GetIndexParameters().Length > 0)
            {
                return null;
            }

            var value = property.GetValue(this);

            // Text counts as missing when it is empty or only white space.
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
            {
                return string.Format(TranslationService.GetTranslation("Validations.Required.Error.Message"), property.Name);
            }

            return null;
        }
    }
}
