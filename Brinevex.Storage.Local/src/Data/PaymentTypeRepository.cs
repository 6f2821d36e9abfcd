/*
 * Stores payment types in the PaymentType table through the DataRepository helpers. A single
 * parameter list built from a PaymentType is used by Insert, and by Update with the row Id
 * appended. Reads return the rows sorted by Ordinal, with Id breaking ties.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System.Collections.Generic;

namespace Brinevex.Storage.Local.Data
{
    public class PaymentTypeRepository : DataRepository<PaymentType>
    {
        /// <summary>
        /// Returns a List rather than an array so Update can append the Id parameter.
        /// </summary>
        private static List<SQLiteQueryParameter> GetQueryArguments(PaymentType paymentType)
        {
            return new List<SQLiteQueryParameter>(new SQLiteQueryParameter[]{
                        new SQLiteQueryParameter("Name", paymentType.Name),
                        new SQLiteQueryParameter("Code", paymentType.Code),
                        new SQLiteQueryParameter("IsChangeAllowed", paymentType.IsChangeAllowed),
                        new SQLiteQueryParameter("IsCustomerRequired", paymentType.IsCustomerRequired),
                        new SQLiteQueryParameter("IsFiscal", paymentType.IsFiscal),
                        new SQLiteQueryParameter("Ordinal", paymentType.Ordinal),
                        new SQLiteQueryParameter("IsEnabled", paymentType.IsEnabled),
                        new SQLiteQueryParameter("IsQuickPayment", paymentType.IsQuickPayment),
                        new SQLiteQueryParameter("OpenCashDrawer", paymentType.OpenCashDrawer),
                        new SQLiteQueryParameter("ShortcutKey", paymentType.ShortcutKey),
                        new SQLiteQueryParameter("MarkAsPaid", paymentType.MarkAsPaid)
                    });
        }

        /// <summary>
        /// IsSlipRequired is read but neither INSERT nor UPDATE writes it, so its stored value
        /// comes from outside this class.
        /// </summary>
        private static readonly string _COLUMNS = "SELECT Id, Name, Code, IsCustomerRequired, IsFiscal, IsSlipRequired, IsChangeAllowed, Ordinal, IsEnabled, IsQuickPayment, OpenCashDrawer, ShortcutKey, MarkAsPaid FROM PaymentType";

        /// <summary>
        /// Id breaks ties, so types with equal Ordinal keep a stable order.
        /// </summary>
        private static readonly string SELECT_PAYMENT_TYPES = _COLUMNS + " ORDER BY Ordinal, Id";
        private static readonly string INSERT = "INSERT INTO PaymentType (Name, Code, IsCustomerRequired, IsFiscal, IsChangeAllowed, Ordinal, IsEnabled, IsQuickPayment, OpenCashDrawer, ShortcutKey, MarkAsPaid) VALUES (:Name, :Code, :IsCustomerRequired, :IsFiscal, :IsChangeAllowed, :Ordinal, :IsEnabled, :IsQuickPayment, :OpenCashDrawer, :ShortcutKey, :MarkAsPaid)";
        private static readonly string UPDATE = "UPDATE PaymentType SET Name=:Name, Code=:Code, IsCustomerRequired=:IsCustomerRequired, IsFiscal=:IsFiscal, IsChangeAllowed=:IsChangeAllowed, Ordinal=:Ordinal, IsEnabled=:IsEnabled, IsQuickPayment=:IsQuickPayment, OpenCashDrawer=:OpenCashDrawer, ShortcutKey=:ShortcutKey, MarkAsPaid=:MarkAsPaid WHERE Id=:Id";
        /// <summary>
        /// COLLATE NOCASE makes the key match ignore letter case.
        /// </summary>
        private static readonly string SELECT_PAYMENT_TYPE_BY_SHORTUCT_KEY = _COLUMNS + " WHERE ShortcutKey = :ShortcutKey COLLATE NOCASE";

        private static readonly PaymentTypeRowMapper paymentTypeRowMapper = new PaymentTypeRowMapper();

        public override IEnumerable<PaymentType> All()
        {
            return GetList(SELECT_PAYMENT_TYPES, paymentTypeRowMapper);
        }

        /// <summary>
        /// Writes the new row id back into paymentType, and reports success when that id is
        /// positive.
        /// </summary>
        public override bool Insert(PaymentType paymentType)
        {
            long id = 0;

            Execute(INSERT, GetQueryArguments(paymentType), out id);

            paymentType.Id = id;

            return id > 0;
        }

        /// <summary>
        /// Every column listed in UPDATE is overwritten from paymentType, matched by its Id.
        /// </summary>
        public void Update(PaymentType paymentType)
        {
            var args = GetQueryArguments(paymentType);
            args.Add(new SQLiteQueryParameter("Id", paymentType.Id));

            Execute(UPDATE, args);
        }

        public PaymentType GetByShortcutKey(string shortcutKey)
        {
            return Get(SELECT_PAYMENT_TYPE_BY_SHORTUCT_KEY, SQLiteQueryParameter.Single("ShortcutKey", shortcutKey), paymentTypeRowMapper);
        }
    }
}
