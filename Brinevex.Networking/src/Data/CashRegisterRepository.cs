/*
 * Stores cash registers through the shared entity repository, which runs the select text supplied
 * here, and adds renaming a register by its Id and counting rows to tell whether more than one
 * register exists.
 */
namespace Brinevex.Networking.Data
{
    using Brinevex.Data;
    using Brinevex.Pos.Core.Models;

    public class CashRegisterRepository : EntityRepository<CashRegister>
    {
        private static readonly string SELECT_ALL = "SELECT Id, Name FROM CashRegister";
        private static readonly string UPDATE = "UPDATE CashRegister SET Name=@Name WHERE Id=@Id";
        private static readonly string COUNT_CASH_REGISTSERS = "SELECT COUNT(*) FROM CashRegister";

        protected override string SelectQueryString => SELECT_ALL;

        protected override string InsertQueryString => base.InsertQueryString;

        public void Update(CashRegister cashRegister)
        {
            Execute(UPDATE,
                new QueryParameter("Name", cashRegister.Name),
                new QueryParameter("Id", cashRegister.Id));
        }

        public bool HasMultipleCashRegisters()
        {
            // Any count of two or more gives true; zero or one row gives false.
            return Get<int>(COUNT_CASH_REGISTSERS) > 1;
        }
    }
}
