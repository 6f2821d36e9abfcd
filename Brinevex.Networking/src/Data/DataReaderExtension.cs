/*
 * Extension methods that read a column, picked by its index, from a data reader or record and
 * convert it to decimal or float through Convert. The OrZero variants check for a database null
 * first and give 0 instead, while the others hand the raw value straight to Convert.
 */
using System;
using System.Data;

namespace Brinevex.Networking.Data
{
    public static class DataReaderExtension
    {
        /// <summary>
        /// A DBNull value here makes Convert.ToDecimal throw InvalidCastException, so nullable
        /// columns belong with ToDecimalOrZero.
        /// </summary>
        public static decimal ToDecimal(this IDataReader reader, int index)
        {
            return Convert.ToDecimal(reader[index]);
        }

        public static decimal ToDecimal(this IDataRecord record, int index)
        {
            return Convert.ToDecimal(record[index]);
        }

        public static float ToFloat(this IDataRecord record, int index)
        {
            // Reads the value as a float, so any fractional part
            // is kept.
            return Convert.ToSingle(record[index]);
        }

        public static decimal ToDecimalOrZero(this IDataRecord record, int index)
        {
            // The null check comes first because converting DBNull throws; a null column yields 0m
            // rather than an error.
            if (!record.IsDBNull(index))
            {
                return Convert.ToDecimal(record[index]);
            }

            return decimal.Zero;
        }

        public static decimal ToDecimalOrZero(this IDataReader reader, int index)
        {
            if (!reader.IsDBNull(index))
            {
                return Convert.ToDecimal(reader[index]);
            }

            return decimal.Zero;
        }
    }
}
