using Brinevex.Pos.Core.Validation.Attributes;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Represents an entity Company.
    /// </summary>
    [LanguageKeyPrefix("Management.Customers.Customer.General")]
    public class Company : LegalEntity
    {
        /// <summary>
        /// Gets or sets the unique identifier. In the case of sqlite database it's typeof(long). In the case of SqlServer database it's typeof(int).
        /// </summary>
        public object Id { get; set; }

        /// <summary>
        /// Created lazily, so the getter never returns null.
        /// </summary>
        private BankAccount _bankAccount;
        /// <summary>
        /// Gets or sets the bank details.
        /// </summary>
        [MaxLength(200, LanguageKey = "Management.Company.Details.BankAccount.Number", Path = "BankAccount.Number")]
        [MaxLength(300, LanguageKey = "Management.Company.Details.BankAccount.BankDetails", Path = "BankAccount.BankDetails")]
        public BankAccount BankAccount
        {
            get
            {
                // The getter creates an empty account on first read, even after null was assigned,
                // so the MaxLength paths always resolve.
                if(_bankAccount == null)
                {
                    _bankAccount = new BankAccount();
                }

                return _bankAccount;
            }
            set
            {
                _bankAccount = value;
            }
        }

        /// <summary>
        /// Gets or sets the company logo.
        /// </summary>
        public byte[] Logo { get; set; }
    }
}
