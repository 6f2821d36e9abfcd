/*
 * Stores starting-cash records and links them to Z reports. A record is open while its
 * ZReportNumber is null. Insert creates records in that state, OpenStartingCashExists and
 * GetOpenStartingCashRecords read them, and CloseOpenStartingCashRecords stamps them with a report
 * number. After that, only GetStartingCashRecordsForZReport finds them.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    public class StartingCashRepository : Repository
    {
        /// <summary>
        /// Both select queries append their WHERE clause to this, so they return the same columns
        /// to startingCashRecordRowMapper. The inner join drops records whose UserId matches no
        /// user.
        /// </summary>
        private static readonly string _SELECT = "SELECT SC.Id, U.Id, U.FirstName, U.LastName, SC.Amount, SC.Description, SC.StartingCashType, SC.ZReportNumber, SC.DateCreated FROM StartingCash SC INNER JOIN User AS U ON U.Id = SC.UserId";

        private static readonly string SELECT_OPEN_RECORDS = _SELECT + " WHERE SC.ZReportNumber IS NULL";

        private static readonly string SELECT_RECORDS_BY_Z_REPORT_NUMBER = _SELECT + " WHERE SC.ZReportNumber = :Number";

        private static readonly string INSERT_RECORD = @"INSERT INTO StartingCash (UserId, Amount, Description, StartingCashType, DateCreated) VALUES (:UserId, :Amount, :Description, :StartingCashType, :DateCreated)";

        private static readonly string COUNT_OPEN_RECORDS = @"SELECT COUNT(*) FROM StartingCash WHERE ZReportNumber IS NULL";

        private static readonly string CLOSE_OPEN_RECORDS = @"UPDATE StartingCash SET ZReportNumber = :number WHERE ZReportNumber IS NULL";

        private static readonly StartingCashRecordRowMapper startingCashRecordRowMapper = new StartingCashRecordRowMapper();

        public void Insert(StartingCashRecord record)
        {
            long id = 0;

            Execute(
                INSERT_RECORD,
                new[] { new SQLiteQueryParameter("UserId", record.User.Id),
                        new SQLiteQueryParameter("Amount", record.Amount),
                        new SQLiteQueryParameter("Description", record.Description),
                        new SQLiteQueryParameter("StartingCashType", (int)record.StartingCashType),
                        new SQLiteQueryParameter("DateCreated", record.DateCreated) }, out id);

            // The generated row id arrives through the out argument and is copied onto the record,
            // so the caller has it without reloading.
            record.Id = id;
        }

        public bool OpenStartingCashExists()
        {
            // COUNT(*) is converted to int, and any count above zero means at least one record is
            // still open.
            return Convert.ToInt32(Get<object>(COUNT_OPEN_RECORDS)) > 0;
        }

        public void CloseOpenStartingCashRecords(int zReportNumber)
        {
            // Every open record is closed at once, whoever created it. Records already closed keep
            // their earlier number.
            Execute(
                CLOSE_OPEN_RECORDS,
                SQLiteQueryParameter.Single("number", zReportNumber));
        }

        public IEnumerable<StartingCashRecord> GetOpenStartingCashRecords()
        {
            return GetList(SELECT_OPEN_RECORDS, startingCashRecordRowMapper);
        }

        internal IEnumerable<StartingCashRecord> GetStartingCashRecordsForZReport(int zReportNumber)
        {
            return GetList(SELECT_RECORDS_BY_Z_REPORT_NUMBER, SQLiteQueryParameter.Single("Number", zReportNumber), startingCashRecordRowMapper);
        }
    }
}
