namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Outcome of a model validation. Error is the title and Message the text shown to the user;
    /// CanIgnore marks a failure of an optional validator.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; set; }

        public bool CanIgnore { get; set; }

        public string Error { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The object that failed validation.
        /// </summary>
        public object Data { get; set; }
    }
}
