using System;
using System.Collections.Generic;

using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Networking.Data.RowMappers;

namespace Brinevex.Networking.Data
{
    public class ZReportRepository : EntityRepository<ZReport>
    {
        private static readonly string SELECT_LAST_Z_REPORT_DOCUMENT_ID = "SELECT COALESCE(MAX(ToDocumentId), 0) FROM ZReport WHERE CashRegisterId=@CashRegisterId";
        /// <summary>
        /// For a register with no Z report yet, COALESCE makes the result 0.
        /// </summary>
        private static readonly string SELECT_LAST_Z_REPORT_NUMBER = "SELECT COALESCE(MAX(Number), 0) FROM ZReport WHERE CashRegisterId=@CashRegisterId";

        // INSERT
        private static readonly string INSERT = "INSERT INTO ZReport (CashRegisterId, Number, FromDocumentId, ToDocumentId, DateCreated) OUTPUT INSERTED.[Id] VALUES (@CashRegisterId, @Number, @FromDocumentId, @ToDocumentId, @DateCreated)";
        /// <summary>
        /// Example: if the latest report for register 3 ended at document 120 and documents 121 to
        /// 135 exist for it, this query returns 121 and the next one returns 135. With no newer
        /// documents, both return 0.
        /// </summary>
        private static readonly string SELECT_FIRST_OPEN_DOCUMENT_ID = "SELECT COALESCE(MIN(Id),0) FROM Document WHERE CashRegisterId=@CashRegisterId AND Id > (SELECT COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId)";
        private static readonly string SELECT_LAST_OPEN_DOCUMENT_ID = "SELECT COALESCE(MAX(Id),0) FROM Document WHERE CashRegisterId=@CashRegisterId AND Id > (SELECT COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId)";
        
        private static readonly string SELECT_Z_REPORTS = "SELECT Id, Number, FromDocumentId, ToDocumentId, DateCreated FROM ZReport WHERE CashRegisterId=@CashRegisterId AND DateCreated >= @From AND DateCreated <= @To";
        private static readonly string SELECT_Z_REPORT_BY_NUMBER = "SELECT Id, Number, FromDocumentId, ToDocumentId, DateCreated FROM ZReport WHERE CashRegisterId=@CashRegisterId AND Number=@Number";

        private static readonly ZReportRowMapper rowMapper = new ZReportRowMapper();

        public int GetLastZReportDocumentId(object cashRegisterId)
        {
            return Convert.ToInt32(Get<object>(SELECT_LAST_Z_REPORT_DOCUMENT_ID, QueryParameter.Single("CashRegisterId", cashRegisterId)));
        }
        
        public int GetLastZReportNumber(object cashRegisterId)
        {
            return Convert.ToInt32(Get<object>(SELECT_LAST_Z_REPORT_NUMBER, QueryParameter.Single("CashRegisterId", cashRegisterId)));
        }

        /// <summary>
        /// The converted int is returned boxed as object.
        /// </summary>
        public object GetFirstOpenDocumentId(object cashRegisterId)
        {
            return Convert.ToInt32(Get<object>(SELECT_FIRST_OPEN_DOCUMENT_ID, QueryParameter.Single("CashRegisterId", cashRegisterId)));
        }

        public object GetLastOpenDocumentId(object cashRegisterId)
        {
            return Convert.ToInt32(Get<object>(SELECT_LAST_OPEN_DOCUMENT_ID, QueryParameter.Single("CashRegisterId", cashRegisterId)));
        }

        public override bool Insert(ZReport entity)
        {
            // A DateCreated left at DateTime.MinValue is treated as unset and replaced with the
            // current local time.
            var result = Get<int>(INSERT, new QueryParameter("CashRegisterId", entity.CashRegister.Id),
                                          new QueryParameter("Number", entity.Number),
                                          new QueryParameter("FromDocumentId", entity.FromDocumentId),
                                          new QueryParameter("ToDocumentId", entity.ToDocumentId),
                                          new QueryParameter("DateCreated", entity.DateCreated == DateTime.MinValue ? DateTime.Now : entity.DateCreated));
            
            // Id is only set when the returned key is positive, and the same test gives the
            // result.
            if (result > 0)
            {
                entity.Id = result;
            }

            return result > 0;
        }

        public IEnumerable<ZReport> GetZReports(object cashRegisterId, DateTime from, DateTime to)
        {
            // Both bounds are inclusive. A `to` value at midnight leaves out reports created later
            // that day.
            return GetList(SELECT_Z_REPORTS, new[] { new QueryParameter("CashRegisterId", cashRegisterId),
                                             new QueryParameter("From", from),
                                             new QueryParameter("To", to) },
                                             rowMapper);
        }

        public ZReport GetZReport(object cashRegisterId, int zReportNumber)
        {
            // Finds a report by register and number. This is the same number that
            // CloseOpenStartingCashRecords writes onto a register's starting-cash records.
            return Get(SELECT_Z_REPORT_BY_NUMBER, new[] { new QueryParameter("CashRegisterId", cashRegisterId),
                                                  new QueryParameter("Number", zReportNumber) },
                                                  rowMapper);
        }      
    }
}
