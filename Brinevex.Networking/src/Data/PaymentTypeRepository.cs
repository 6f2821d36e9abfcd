/*
 * Reads and writes payment type rows with parameterized SQL, and maps every result through one
 * shared row mapper. Insert and Update use the same argument builder. Insert lets the database
 * generate the key and writes it back to the model, while Update appends the key to those same
 * arguments. Listing is ordered by Ordinal, and a single type can be looked up by its shortcut
 * key.
 */
using Brinevex.Networking.Data.RowMappers;
using System.Collections.Generic;
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Linq;

namespace Brinevex.Networking.Data
{
    public class PaymentTypeRepository : EntityRepository<PaymentType>
    {
        private static readonly string _COLUMNS = "SELECT Id, Name, Code, IsCustomerRequired, IsFiscal, IsSlipRequired, IsChangeAllowed, Ordinal, IsEnabled, IsQuickPayment, OpenCashDrawer, ShortcutKey, MarkAsPaid FROM PaymentType";

        /// <summary>
        /// Id breaks ties between equal Ordinal values, so types with the same Ordinal still come
        /// back in a fixed order.
        /// </summary>
        private static readonly string SELECT_PAYMENT_TYPES = _COLUMNS + " ORDER BY Ordinal, Id";

        private static readonly string INSERT = "INSERT INTO PaymentType (Name, Code, IsCustomerRequired, IsFiscal, IsSlipRequired, IsChangeAllowed, Ordinal, IsEnabled, IsQuickPayment, OpenCashDrawer, ShortcutKey, MarkAsPaid) OUTPUT INSERTED.[Id] VALUES (@Name, @Code, @IsCustomerRequired, @IsFiscal, @IsSlipRequired, @IsChangeAllowed, @Ordinal, @IsEnabled, @IsQuickPayment, @OpenCashDrawer, @ShortcutKey, @MarkAsPaid)";
        private static readonly string UPDATE = "UPDATE PaymentType SET Name=@Name, Code=@Code, IsCustomerRequired=@IsCustomerRequired, IsFiscal=@IsFiscal, IsSlipRequired=@IsSlipRequired, IsChangeAllowed=@IsChangeAllowed, Ordinal=@Ordinal, IsEnabled=@IsEnabled, IsQuickPayment=@IsQuickPayment, OpenCashDrawer=@OpenCashDrawer, ShortcutKey=@ShortcutKey, MarkAsPaid=@MarkAsPaid WHERE Id=@Id";

        private static readonly string SELECT_PAYMENT_TYPE_BY_SHORTUCT_KEY = _COLUMNS + " WHERE ShortcutKey = @ShortcutKey";

        private static readonly PaymentTypeRowMapper paymentTypeRowMapper = new PaymentTypeRowMapper();

        /// <summary>
        /// Returns a List rather than an array so that Update can append the Id parameter.
        /// </summary>
        private static List<QueryParameter> GetQueryArguments(PaymentType paymentType)
        {
            return new List<QueryParameter>(
                new QueryParameter[] {
                new QueryParameter("Name", paymentType.Name),
                new QueryParameter("Code", paymentType.Code),
                new QueryParameter("IsChangeAllowed", paymentType.IsChangeAllowed),
                new QueryParameter("IsCustomerRequired", paymentType.IsCustomerRequired),
                new QueryParameter("IsFiscal", paymentType.IsFiscal),
                new QueryParameter("IsSlipRequired", paymentType.IsSlipRequired),
                new QueryParameter("Ordinal", paymentType.Ordinal),
                new QueryParameter("IsEnabled", paymentType.IsEnabled),
                new QueryParameter("IsQuickPayment", paymentType.IsQuickPayment),
                new QueryParameter("OpenCashDrawer", paymentType.OpenCashDrawer),
                new QueryParameter("ShortcutKey", paymentType.ShortcutKey),
                new QueryParameter("MarkAsPaid", paymentType.MarkAsPaid)
                });
        }

        public override IEnumerable<PaymentType> All()
        {
            return base.GetList(SELECT_PAYMENT_TYPES, paymentTypeRowMapper);
        }

        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the generated key, which is stored on the model. The result
        /// is true only for a positive key.
        /// </summary>
        public override bool Insert(PaymentType paymentType)
        {
            var id = base.Get<int>(INSERT, GetQueryArguments(paymentType));

            paymentType.Id = id;

            return id > 0;
        }

        /// <summary>
        /// Overwrites every column from the model, so paymentType.Id must identify an existing row.
        /// </summary>
        public void Update(PaymentType paymentType)
        {
            var args = GetQueryArguments(paymentType);
            args.Add(new QueryParameter("Id", paymentType.Id));

            base.Execute(UPDATE, args);
        }

        /// <summary>
        /// Matches the shortcut key exactly and maps the row through the shared mapper.
        /// </summary>
        public PaymentType GetByShortcutKey(string shortcutKey)
        {
            return base.Get(SELECT_PAYMENT_TYPE_BY_SHORTUCT_KEY, QueryParameter.Single("ShortcutKey", shortcutKey), paymentTypeRowMapper);
        }
    }
}
