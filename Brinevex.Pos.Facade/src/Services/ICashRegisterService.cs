using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Cash registers, their Z reports and starting cash.
    /// </summary>
    public interface ICashRegisterService
    {
        /// <summary>
        /// The register this program runs on.
        /// </summary>
        CashRegister Current { get; }

        CashRegister GetCashRegister(object id);

        IEnumerable<CashRegister> GetCashRegisters();

        void Insert(CashRegister cashRegister);

        void Update(CashRegister cashRegister);

        void Delete(object id);

        /// <summary>
        /// Closes the business day and returns its new Z report.
        /// </summary>
        ZReport CloseRegister();

        int GetLastZReportNumber();

        bool StartingCashExists();

        void InsertStartingCash(StartingCashRecord record);
    }
}
