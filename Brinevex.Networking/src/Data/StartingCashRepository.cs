/*
 * Stores starting-cash records for cash registers and ties them to Z reports. A record counts as
 * open while its ZReportNumber is null. CloseOpenStartingCashRecords stamps every open record of a
 * register with a report's number. After that, those records come back from
 * GetStartingCashRecordsForZReport and no longer from GetOpenStartingCashRecords. Both reads share
 * one SELECT and one row mapper and differ only in their WHERE clause.
 */
using System;
using System.Collections.Generic;
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Networking.Data.RowMappers;

namespace Brinevex.Networking.Data
{
    public class StartingCashRepository : Repository
    {
        public void Insert(StartingCashRecord record)
        {
            // The generated key comes back through OUTPUT INSERTED.[Id]. ZReportNumber is not
            // among the inserted columns, so a new record starts open. The cash register may be
            // null, and the type enum is stored as its integer value.
            record.Id = Get<int>(INSERT_RECORD,
                    new QueryParameter("UserId", record.User.Id),
                    new QueryParameter("CashRegisterId", record.CashRegister?.Id),
                    new QueryParameter("Amount", record.Amount),
                    new QueryParameter("Description", record.Description),
                    new QueryParameter("StartingCashType", (int)record.StartingCashType),
                    new QueryParameter("DateCreated", record.DateCreated));
        }

        public bool OpenStartingCashExists(object cashRegisterId)
        {
            // Returns true as soon as the count of open records for the register is at least one.
            return Get<int>(COUNT_OPEN_RECORDS,
                                    QueryParameter.Single("CashRegisterId", cashRegisterId)) > 0;
        }

        public void CloseOpenStartingCashRecords(ZReport report)
        {
            // Only rows with a null ZReportNumber are updated, so records already closed by an
            // earlier report keep their number.
            Execute(CLOSE_OPEN_RECORDS, new QueryParameter("CashRegisterId", report.CashRegister.Id),
                                        new QueryParameter("Number", report.Number));
        }

        public IEnumerable<StartingCashRecord> GetOpenStartingCashRecords(object cashRegisterId)
        {
            return GetList(SELECT_OPEN_RECORDS, QueryParameter.Single("CashRegisterId", cashRegisterId), startingCashRecordRowMapper);
        }

        internal IEnumerable<StartingCashRecord> GetStartingCashRecordsForZReport(object cashRegisterId, int zReportNumber)
        {
            return GetList(SELECT_RECORDS_BY_Z_REPORT_NUMBER, new[] { new QueryParameter("CashRegisterId", cashRegisterId), new QueryParameter("Number", zReportNumber) }, startingCashRecordRowMapper);
        }

        #region Static members

        /// <summary>
        /// The inner join drops a record whose user row is missing. The left join still returns the
        /// record's columns when no cash register row matches.
        /// </summary>
        private static readonly string _SELECT = @"SELECT	SC.Id, 
		                                                    U.Id AS UserId, 
		                                                    U.FirstName, 
		                                                    U.LastName, 
		                                                    SC.Amount, 
		                                                    SC.Description, 
		                                                    SC.StartingCashType, 
		                                                    SC.ZReportNumber,
		                                                    CR.Id,
		                                                    CR.Name, 
		                                                    SC.DateCreated
                                                    FROM    StartingCash AS SC INNER JOIN
                                                            [User] AS U ON U.Id = SC.UserId
		                                                    LEFT JOIN CashRegister CR ON CR.Id = SC.CashRegisterId";

        /// <summary>
        /// Static readonly fields are initialized in declaration order, so _SELECT must stay
        /// declared above the fields that append to it. Otherwise they would be built from a null
        /// prefix and hold only their WHERE clause.
        /// </summary>
        private static readonly string SELECT_OPEN_RECORDS = _SELECT + " WHERE SC.CashRegisterId = @CashRegisterId AND SC.ZReportNumber IS NULL";

        private static readonly string INSERT_RECORD = "INSERT INTO StartingCash (UserId, CashRegisterId, Amount, Description, StartingCashType, DateCreated) OUTPUT INSERTED.[Id] VALUES (@UserId, @CashRegisterId, @Amount, @Description, @StartingCashType, @DateCreated)";
        private static readonly string COUNT_OPEN_RECORDS = "SELECT COUNT(*) FROM StartingCash WHERE CashRegisterId = @CashRegisterId AND ZReportNumber IS NULL";
        private static readonly string CLOSE_OPEN_RECORDS = "UPDATE StartingCash SET ZReportNumber = @Number WHERE CashRegisterId = @CashRegisterId AND ZReportNumber IS NULL";
        private static readonly string SELECT_RECORDS_BY_Z_REPORT_NUMBER = _SELECT + " WHERE SC.CashRegisterId = @CashRegisterId AND SC.ZReportNumber = @Number";

        /// <summary>
        /// One mapper instance is shared by every repository instance and every call.
        /// </summary>
        private static readonly StartingCashRecordRowMapper startingCashRecordRowMapper = new StartingCashRecordRowMapper();

        #endregion
    }
}
