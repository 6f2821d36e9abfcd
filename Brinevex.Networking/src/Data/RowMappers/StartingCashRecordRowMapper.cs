/*
 * Maps one starting cash row by position to a StartingCashRecord with its user and, when present,
 * its cash register.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents Starting Cash record row mapper.
    /// </summary>
    public class StartingCashRecordRowMapper : IRowMapper<StartingCashRecord>
    {
        /// <summary>
        /// Maps IDataRecord to a StartingCashRecord model.
        /// </summary>
        /// <param name="record">IDataRecord</param>
        public StartingCashRecord Map(IDataRecord record)
        {
            // Amount is read with GetDouble, so the column must come back as a floating-point
            // value, and Convert.ToDecimal then keeps at most 15 significant digits of it.
            // StartingCashType is an unchecked enum cast. When the register id in column 8 is
            // null, CashRegister stays null and the name in column 9 is not read.
            return new StartingCashRecord
            {
                Id = record.GetValue(0),
                User = new User
                {
                    Id = record.GetValue(1),
                    FirstName = record.GetNullableString(2),
                    LastName = record.GetNullableString(3)
                },
                Amount = Convert.ToDecimal(record.GetDouble(4)),
                Description = record.GetNullableString(5),
                StartingCashType = (StartingCashType)record.GetInt32(6),
                ZReportNumber = record.GetNullableInt32(7),
                CashRegister = !record.IsDBNull(8) ? new CashRegister
                {
                    Id = record.GetValue(8),
                    Name = record.GetNullableString(9)
                } : null,
                DateCreated = record.GetDateTime(10)
            };
        }
    }
}
