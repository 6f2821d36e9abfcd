/*
 * Presents one fixed cash register and handles register closing and starting cash. Closing builds
 * a Z report numbered one past the last, spanning the first to last open document ids, and records
 * it. It then closes open starting-cash records and open payments against that report.
 * Repositories live in static fields, so constructing any instance re-points them for all
 * instances. Inserting, updating or deleting a register is not supported and throws.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using System;
using System.Collections.Generic;
using System.Reflection;
using Brinevex.Pos.Core;

namespace Brinevex.Storage.Local.Services
{
    public class CashRegisterService : LocalService, ICashRegisterService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every lookup returns this same register with id 1, whatever id is asked for.
        /// </summary>
        private static readonly CashRegister CASH_REGISTER = new CashRegister { Id = 1, Name = "POS" };
        private static ZReportRepository zReportRepo;
        private static StartingCashRepository startingCashRepo;
        private static DocumentRepository documentRepository;

        public CashRegisterService() : base()
        {
            InitializeRepositories();
        }

        public CashRegisterService(string dataFile) : base(dataFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            zReportRepo = this.InitializeRepository<ZReportRepository>();
            startingCashRepo = this.InitializeRepository<StartingCashRepository>();
            documentRepository = this.InitializeRepository<DocumentRepository>();
        }

        public CashRegister Current
        {
            get
            {
                return CASH_REGISTER;
            }
            // Assignments are ignored; Current always returns the fixed register.
            set
            {
            }
        }

        public CashRegister GetCashRegister(object id)
        {
            return CASH_REGISTER;
        }

        public IEnumerable<CashRegister> GetCashRegisters()
        {
            return new CashRegister[] { CASH_REGISTER };
        }

        public ZReport CloseRegister()
        {
            logger.Info("Closing register and creating Z report");

            // Example: if the last Z report is number 4, the new one is 5; the user is taken from
            // the current session.
            var zReport = new ZReport
            {
                Number = zReportRepo.GetLastZReportNumber() + 1,
                FromDocumentId = zReportRepo.GetFirstOpenDocumentId(),
                ToDocumentId = zReportRepo.GetLastOpenDocumentId(),
                User = Session.Get<User>()
            };

            // Inserted first; the next two steps close open starting-cash records under this
            // number and open payments against this report.
            zReportRepo.Insert(zReport);

            startingCashRepo.CloseOpenStartingCashRecords(zReport.Number);

            documentRepository.CloseOpenPayments(zReport);

            logger.Info($"Z report created.\n\tNumber: {zReport.Number}\n\tFrom: {zReport.FromDocumentId}\n\tTo: {zReport.ToDocumentId}");

            return zReport;
        }

        public int GetLastZReportNumber()
        {
            return zReportRepo.GetLastZReportNumber();
        }

        public bool StartingCashExists()
        {
            return startingCashRepo.OpenStartingCashExists();
        }

        public void InsertStartingCash(StartingCashRecord record)
        {
            startingCashRepo.Insert(record);
        }

        public IEnumerable<StartingCashRecord> GetOpenStartingCashRecords()
        {
            return startingCashRepo.GetOpenStartingCashRecords();
        }

        public void Insert(CashRegister cashRegister)
        {
            throw new NotImplementedException("Operation not supported");
        }

        public void Update(CashRegister cashRegister)
        {
            throw new NotImplementedException("Operation not supported");
        }

        public void Delete(object id)
        {
            throw new NotImplementedException("Operation not supported");
        }
    }
}
