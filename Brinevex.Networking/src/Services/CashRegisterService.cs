using Brinevex.Common.Logging;
using Brinevex.Networking.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// The registers of the shared database; this program runs on the one chosen in the
    /// database settings, and its business days close with Z reports of their own.
    /// </summary>
    public class CashRegisterService : ICashRegisterService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<CashRegisterService>();
        private readonly CashRegisterRepository cashRegisterRepository = new CashRegisterRepository();
        private readonly ZReportRepository zReportRepository = new ZReportRepository();
        private readonly StartingCashRepository startingCashRepository = new StartingCashRepository();
        private readonly DocumentRepository documentRepository = new DocumentRepository();

        public CashRegister Current => Configuration<Config>.Instance.CashRegister;

        public CashRegister GetCashRegister(object id)
        {
            return cashRegisterRepository.GetById(id);
        }

        public IEnumerable<CashRegister> GetCashRegisters()
        {
            return cashRegisterRepository.All();
        }

        public void Insert(CashRegister cashRegister)
        {
            cashRegisterRepository.Insert(cashRegister);
        }

        public void Update(CashRegister cashRegister)
        {
            cashRegisterRepository.Update(cashRegister);
        }

        public void Delete(object id)
        {
            cashRegisterRepository.Delete(id);
        }

        /// <summary>
        /// The report takes the next number of this register and its open documents; it is
        /// stored first, then it closes the open starting cash and payments.
        /// </summary>
        public ZReport CloseRegister()
        {
            var zReport = new ZReport
            {
                CashRegister = Current,
                Number = zReportRepository.GetLastZReportNumber(Current.Id) + 1,
                FromDocumentId = zReportRepository.GetFirstOpenDocumentId(Current.Id),
                ToDocumentId = zReportRepository.GetLastOpenDocumentId(Current.Id),
                User = Session.Get<User>()
            };

            zReportRepository.Insert(zReport);
            startingCashRepository.CloseOpenStartingCashRecords(zReport);
            documentRepository.CloseOpenPayments(zReport);

            logger.Info($"Z report {zReport.Number} created for register {Current.Name}");

            return zReport;
        }

        public int GetLastZReportNumber()
        {
            return zReportRepository.GetLastZReportNumber(Current.Id);
        }

        public bool StartingCashExists()
        {
            return startingCashRepository.OpenStartingCashExists(Current.Id);
        }

        public void InsertStartingCash(StartingCashRecord record)
        {
            startingCashRepository.Insert(record);
        }
    }
}
