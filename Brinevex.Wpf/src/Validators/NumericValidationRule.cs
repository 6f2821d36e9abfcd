/*
 * Checks the bound value in a fixed order: emptiness, then parsing, then Min, then Max. The first
 * failing check returns its message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Validators
{
    /// <summary>
    /// Accepts a number, parsed in the binding's culture, within the optional Min and Max. An empty
    /// value passes only when AllowNull is set.
    /// </summary>
    public class NumericValidationRule : ValidationRule
    {
        public bool AllowNull { get; set; }

        public decimal? Min { get; set; }

        public decimal? Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value?.ToString();

            // A null value, "" or text of only spaces all count as empty here.
            if (string.IsNullOrWhiteSpace(text))
                return AllowNull ? ValidationResult.ValidResult : new ValidationResult(false, "A value is required.");

            // NumberStyles.Number accepts a sign, group separators and a decimal point, but no
            // currency symbol or exponent. For example, "1,234.5" in en-US parses to 1234.5.
            if (!decimal.TryParse(text, NumberStyles.Number, cultureInfo, out var number))
                return new ValidationResult(false, "The value is not a number.");

            // Both bounds are inclusive: with Min 0 and Max 10, both 0 and 10 pass. If Min is
            // above Max, every number fails.
            if (Min.HasValue && number < Min.Value)
                return new ValidationResult(false, string.Format(cultureInfo, "The value must be at least {0}.", Min.Value));

            if (Max.HasValue && number > Max.Value)
                return new ValidationResult(false, string.Format(cultureInfo, "The value must be at most {0}.", Max.Value));

            return ValidationResult.ValidResult;
        }
    }
}
