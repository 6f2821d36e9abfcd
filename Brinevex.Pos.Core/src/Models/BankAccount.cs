/*
 * Holds a bank account number together with free-text bank details.
 */
namespace Brinevex.Pos.Core.Models
{
    public class BankAccount
    {
        public string Number { get; set; }
        public string BankDetails { get; set; }
    }
}
