/*
 * Stores customers and suppliers in SQLite and reads them back through CustomerRowMapper, with
 * each customer's discounts and loyalty cards kept in their own tables. Insert and Update write
 * the customer row and then replace its discount and card rows inside one TransactionHelper.Run.
 * The child rows use the Id that the insert sets on the customer. All customer reads build on one
 * shared column list, whose order must match the row mapper. Import merges a batch by code, then
 * by name, and writes only the customer columns.
 */
using Brinevex.Common.Helpers;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Customers and suppliers with their discounts and loyalty cards; the customer with Id 1 is
    /// the default customer.
    /// </summary>
    public class CustomerRepository : DataRepository<Customer>
    {
        /// <summary>
        /// Column order is the read order of <see cref="CustomerRowMapper"/>.
        /// </summary>
        private static readonly string _SELECT_COLUMNS = @"SELECT C.Id, C.Code, C.Name, C.TaxNumber, C.StreetName, C.AdditionalStreetName, C.BuildingNumber, C.PlotIdentification, C.CitySubdivisionName,
                                                                  C.PostalCode, C.City, C.CountrySubentity, CN.Id, CN.Code, CN.Name, C.Email, C.PhoneNumber, C.IsEnabled, C.IsCustomer, C.IsSupplier,
                                                                  C.DueDatePeriod, C.IsTaxExempt, C.DateCreated, C.DateUpdated
                                                           FROM   Customer AS C LEFT JOIN Country CN ON CN.Id = C.CountryId ";

        /// <summary>
        /// Lists every customer, disabled ones included, so the default customer with Id 1 is in
        /// the result too.
        /// </summary>
        private static readonly string GET_ALL_CUSTOMERS = _SELECT_COLUMNS + " ORDER BY C.Name";
        /// <summary>
        /// The two flags are ORed. With both set, a row that is a customer or a supplier matches;
        /// with both clear, nothing matches. So GetEnabledCustomers(true, false) returns only
        /// enabled rows with IsSupplier=1.
        /// </summary>
        private static readonly string GET_ALL_ENABLED_CUSTOMERS = _SELECT_COLUMNS + " WHERE C.IsEnabled=1 AND ((:IsCustomer=1 AND C.IsCustomer=1) OR (:IsSupplier=1 AND C.IsSupplier=1)) ORDER BY C.Name";
        private static readonly string GET_CUSTOMER_BY_ID = _SELECT_COLUMNS + " WHERE C.Id=:Id";
        /// <summary>
        /// The card join comes after the country join and before the WHERE. This is valid SQL only
        /// because _SELECT_COLUMNS ends with its FROM clause and has no WHERE.
        /// </summary>
        private static readonly string SELECT_BY_LOYALTY_CARD = _SELECT_COLUMNS + " INNER JOIN LoyaltyCard L ON L.CustomerId = C.Id WHERE L.CardNumber=:Number";
        /// <summary>
        /// A null :Id, as for a customer not yet inserted, compares against every row; otherwise
        /// the customer itself is left out. The name has no null guard, but a null name compares as
        /// unknown in SQL and so matches nothing, like the guarded tax number, email and phone.
        /// </summary>
        private static readonly string SELECT_SIMILAR_CUSTOMER = _SELECT_COLUMNS + @" WHERE (:Id IS NULL OR C.Id <> :Id)
                                                                     AND (C.Name = :Name OR (:TaxNumber IS NOT NULL AND C.TaxNumber = :TaxNumber)
                                                                          OR (:Email IS NOT NULL AND C.Email = :Email) OR (:PhoneNumber IS NOT NULL AND C.PhoneNumber = :PhoneNumber))";

        /// <summary>
        /// DateCreated and DateUpdated both take :CurrentDate, so a new row starts with equal
        /// dates.
        /// </summary>
        private static readonly string INSERT_CUSTOMER = @"INSERT INTO Customer (Code, Name, TaxNumber, StreetName, AdditionalStreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, PostalCode, City, CountrySubentity,
                                                                                 CountryId, Email, PhoneNumber, IsEnabled, IsCustomer, IsSupplier, DueDatePeriod, IsTaxExempt, DateCreated, DateUpdated)
                                                           VALUES (:Code, :Name, :TaxNumber, :StreetName, :AdditionalStreetName, :BuildingNumber, :PlotIdentification, :CitySubdivisionName, :PostalCode, :City, :CountrySubentity,
                                                                   :CountryId, :Email, :PhoneNumber, :IsEnabled, :IsCustomer, :IsSupplier, :DueDatePeriod, :IsTaxExempt, :CurrentDate, :CurrentDate)";

        /// <summary>
        /// DateCreated is not in the SET list, so an update keeps the creation date and moves only
        /// DateUpdated.
        /// </summary>
        private static readonly string UPDATE_CUSTOMER = @"UPDATE Customer SET Code=:Code, Name=:Name, TaxNumber=:TaxNumber, StreetName=:StreetName, AdditionalStreetName=:AdditionalStreetName, BuildingNumber=:BuildingNumber,
                                                                  PlotIdentification=:PlotIdentification, CitySubdivisionName=:CitySubdivisionName, PostalCode=:PostalCode, City=:City, CountrySubentity=:CountrySubentity,
                                                                  CountryId=:CountryId, Email=:Email, PhoneNumber=:PhoneNumber, IsEnabled=:IsEnabled, IsCustomer=:IsCustomer, IsSupplier=:IsSupplier,
                                                                  DueDatePeriod=:DueDatePeriod, IsTaxExempt=:IsTaxExempt, DateUpdated=:CurrentDate
                                                           WHERE Id=:Id";

        /// <summary>
        /// A group discount (Type 1) with Uid 0 is the discount on all products; the other rows
        /// take their name from the discounted group or product.
        /// </summary>
        private static readonly string SELECT_CUSTOMER_DISCOUNTS = @"SELECT D.Type, D.Uid, D.Value, 'Products' FROM CustomerDiscount D WHERE D.CustomerId=:Id AND D.Uid = 0 AND D.Type = 1
                                                                     UNION ALL
                                                                     SELECT D.Type, D.Uid, D.Value, G.Name FROM CustomerDiscount D INNER JOIN ProductGroup G ON G.Id = D.Uid AND D.Type = 1 WHERE D.CustomerId=:Id
                                                                     UNION ALL
                                                                     SELECT D.Type, D.Uid, D.Value, P.Name FROM CustomerDiscount D INNER JOIN Product P ON P.Id = D.Uid AND D.Type = 0 WHERE D.CustomerId=:Id";

        /// <summary>
        /// The appended condition lands in the WHERE of the last union branch only, the product
        /// rows; the group and all-products branches stay unfiltered.
        /// </summary>
        private static readonly string SELECT_CUSTOMER_DISCOUNTS_BY_PRODUCT_ID = SELECT_CUSTOMER_DISCOUNTS + " AND D.Uid=:ProductId";

        /// <summary>
        /// Used with INSERT_CUSTOMER_DISCOUNT as delete-all then insert, so saving replaces the
        /// customer's discounts rather than merging them.
        /// </summary>
        private static readonly string DELETE_CUSTOMER_DISCOUNTS = "DELETE FROM CustomerDiscount WHERE CustomerId=:Id";
        private static readonly string INSERT_CUSTOMER_DISCOUNT = "INSERT INTO CustomerDiscount (CustomerId, Type, Uid, Value) VALUES (:CustomerId, :Type, :Uid, :Value)";

        private static readonly string SELECT_LOYALTY_CARDS = "SELECT CardNumber FROM LoyaltyCard WHERE CustomerId=:Id";
        private static readonly string DELETE_LOYALTY_CARDS = "DELETE FROM LoyaltyCard WHERE CustomerId=:Id";
        private static readonly string INSERT_LOYALTY_CARD = "INSERT INTO LoyaltyCard (CustomerId, CardNumber) VALUES (:CustomerId, :CardNumber)";

        /// <summary>
        /// Id &gt; 1 leaves out the default customer, so a database holding only that customer
        /// answers false.
        /// </summary>
        private static readonly string HAS_CUSTOMERS = "SELECT EXISTS(SELECT 1 FROM Customer WHERE Id > 1)";

        /// <summary>
        /// Import's fallback lookup, used when a customer has no code or its code lookup left Id
        /// null.
        /// </summary>
        private static readonly string GET_ID_BY_NAME = "SELECT Id FROM Customer WHERE Name=:Name";
        /// <summary>
        /// Import's first lookup, used only for non-empty codes.
        /// </summary>
        private static readonly string GET_ID_BY_CODE = "SELECT Id FROM Customer WHERE Code=:Code";

        /// <summary>
        /// An import leaves IsSupplier, DueDatePeriod and DateCreated of an existing customer as
        /// they are.
        /// </summary>
        private static readonly string INSERT_CSV_CUSTOMER = @"INSERT INTO Customer (Code, Name, TaxNumber, StreetName, AdditionalStreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, CountrySubentity, PostalCode, City,
                                                                                     CountryId, Email, PhoneNumber, IsEnabled, IsCustomer, IsTaxExempt, DateCreated, DateUpdated)
                                                               VALUES (:Code, :Name, :TaxNumber, :StreetName, :AdditionalStreetName, :BuildingNumber, :PlotIdentification, :CitySubdivisionName, :CountrySubentity, :PostalCode, :City,
                                                                       :CountryId, :Email, :PhoneNumber, :IsEnabled, :IsCustomer, :IsTaxExempt, :CurrentDate, :CurrentDate)";

        /// <summary>
        /// Used only when Import found an Id by code or name; DateUpdated takes the :CurrentDate
        /// that GetQueryArguments built for that customer.
        /// </summary>
        private static readonly string UPDATE_CSV_CUSTOMER = @"UPDATE Customer SET Code=:Code, Name=:Name, TaxNumber=:TaxNumber, StreetName=:StreetName, AdditionalStreetName=:AdditionalStreetName, BuildingNumber=:BuildingNumber,
                                                                      PlotIdentification=:PlotIdentification, CitySubdivisionName=:CitySubdivisionName, CountrySubentity=:CountrySubentity, PostalCode=:PostalCode, City=:City,
                                                                      CountryId=:CountryId, Email=:Email, PhoneNumber=:PhoneNumber, IsEnabled=:IsEnabled, IsCustomer=:IsCustomer, IsTaxExempt=:IsTaxExempt, DateUpdated=:CurrentDate
                                                               WHERE Id=:Id";

        /// <summary>
        /// Being static, one instance of each mapper is shared by all queries of all repository
        /// instances.
        /// </summary>
        private static readonly CustomerRowMapper customerRowMapper = new CustomerRowMapper();
        private static readonly CustomerDiscountRowMapper customerDiscountRowMapper = new CustomerDiscountRowMapper();

        /// <summary>
        /// Builds the named parameters for both the full and the import statements; Id is left out
        /// and added by Update and Import. CountryId is null when the customer has no country.
        /// CurrentDate is the local DateTime.Now at the call, so an insert gives DateCreated and
        /// DateUpdated the same value.
        /// </summary>
        private static List<SQLiteQueryParameter> GetQueryArguments(Customer customer)
        {
            return new List<SQLiteQueryParameter>
            {
                new SQLiteQueryParameter("Code", customer.Code),
                new SQLiteQueryParameter("Name", customer.Name),
                new SQLiteQueryParameter("TaxNumber", customer.TaxNumber),
                new SQLiteQueryParameter("StreetName", customer.StreetName),
                new SQLiteQueryParameter("AdditionalStreetName", customer.AdditionalStreetName),
                new SQLiteQueryParameter("BuildingNumber", customer.BuildingNumber),
                new SQLiteQueryParameter("PlotIdentification", customer.PlotIdentification),
                new SQLiteQueryParameter("CitySubdivisionName", customer.CitySubdivisionName),
                new SQLiteQueryParameter("PostalCode", customer.PostalCode),
                new SQLiteQueryParameter("City", customer.City),
                new SQLiteQueryParameter("CountrySubentity", customer.CountrySubentity),
                new SQLiteQueryParameter("CountryId", customer.Country?.Id),
                new SQLiteQueryParameter("Email", customer.Email),
                new SQLiteQueryParameter("PhoneNumber", customer.PhoneNumber),
                new SQLiteQueryParameter("IsEnabled", customer.IsEnabled),
                new SQLiteQueryParameter("IsCustomer", customer.IsCustomer),
                new SQLiteQueryParameter("IsSupplier", customer.IsSupplier),
                new SQLiteQueryParameter("DueDatePeriod", customer.DueDatePeriod),
                new SQLiteQueryParameter("IsTaxExempt", customer.IsTaxExempt),
                new SQLiteQueryParameter("CurrentDate", DateTime.Now)
            };
        }

        /// <summary>
        /// Replaces the stored discounts and loyalty cards of the customer with its lists; a null
        /// list leaves none.
        /// </summary>
        private static void SetDiscountsAndLoyaltyCards(Customer customer, Connector connector, SQLiteConnection connection)
        {
            // Runs on the caller's connection inside its transaction and needs customer.Id already
            // set, which Insert does before calling. Deleting first makes an empty list clear all
            // rows.
            connector.Execute(DELETE_CUSTOMER_DISCOUNTS, SQLiteQueryParameter.Single("Id", customer.Id), connection);

            foreach (var discount in customer.Discounts ?? new List<CustomerDiscount>())
            {
                // A discount without item is stored with Uid 0, the discount on all products.
                connector.Execute(INSERT_CUSTOMER_DISCOUNT, new[] {
                    new SQLiteQueryParameter("CustomerId", customer.Id),
                    new SQLiteQueryParameter("Type", (int)discount.DiscountType),
                    new SQLiteQueryParameter("Uid", discount.ItemId ?? 0),
                    new SQLiteQueryParameter("Value", discount.Value) }, connection);
            }

            // Cards are cleared and rewritten the same way; each entry of the list, duplicates
            // included, becomes its own insert.
            connector.Execute(DELETE_LOYALTY_CARDS, SQLiteQueryParameter.Single("Id", customer.Id), connection);

            foreach (var card in customer.LoyaltyCards ?? new List<string>())
            {
                connector.Execute(INSERT_LOYALTY_CARD, new[] {
                    new SQLiteQueryParameter("CustomerId", customer.Id),
                    new SQLiteQueryParameter("CardNumber", card) }, connection);
            }
        }

        public override IEnumerable<Customer> All()
        {
            return GetList(GET_ALL_CUSTOMERS, customerRowMapper);
        }

        /// <summary>
        /// The bools become 1 or 0 because the query compares each flag to 1; the parameter order
        /// is suppliers first, customers second.
        /// </summary>
        public IEnumerable<Customer> GetEnabledCustomers(bool suppliers, bool customers)
        {
            return GetList(GET_ALL_ENABLED_CUSTOMERS, new[] {
                new SQLiteQueryParameter("IsCustomer", customers ? 1 : 0),
                new SQLiteQueryParameter("IsSupplier", suppliers ? 1 : 0) }, customerRowMapper);
        }

        /// <summary>
        /// Inserts the customer with its discounts and loyalty cards and sets its new Id.
        /// </summary>
        public override bool Insert(Customer customer)
        {
            long id = 0;

            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                // The out value is the Id SQLite generated for the new row.
                connector.Execute(INSERT_CUSTOMER, GetQueryArguments(customer), connection, out id);

                // Set before SetDiscountsAndLoyaltyCards, whose rows carry CustomerId taken from
                // customer.Id.
                customer.Id = id;

                SetDiscountsAndLoyaltyCards(customer, connector, connection);
            });

            // True when the insert reported a positive row Id; the same value is already on
            // customer.Id.
            return id > 0;
        }

        public void Update(Customer customer)
        {
            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                var parameters = GetQueryArguments(customer);
                // GetQueryArguments omits Id, and the WHERE of UPDATE_CUSTOMER needs it.
                parameters.Add(new SQLiteQueryParameter("Id", customer.Id));

                connector.Execute(UPDATE_CUSTOMER, parameters, connection);

                // Discounts and cards are rewritten on every update, so the customer object must
                // carry its full current lists, not only the changes.
                SetDiscountsAndLoyaltyCards(customer, connector, connection);
            });
        }

        public override Customer GetById(object id)
        {
            return Get(GET_CUSTOMER_BY_ID, SQLiteQueryParameter.Single("Id", id), customerRowMapper);
        }

        public IEnumerable<CustomerDiscount> GetDiscounts(Customer customer)
        {
            // Rows come from three branches: the all-products row, group rows and product rows. A
            // discount whose group or product row no longer exists drops out through the inner
            // joins.
            return GetList(SELECT_CUSTOMER_DISCOUNTS, SQLiteQueryParameter.Single("Id", customer.Id), customerDiscountRowMapper);
        }

        /// <summary>
        /// The product filter applies to the product rows only; group discounts of the customer
        /// are returned as well.
        /// </summary>
        public IEnumerable<CustomerDiscount> GetDiscounts(object customerId, object productId)
        {
            return GetList(SELECT_CUSTOMER_DISCOUNTS_BY_PRODUCT_ID, new[] {
                new SQLiteQueryParameter("Id", customerId),
                new SQLiteQueryParameter("ProductId", productId) }, customerDiscountRowMapper);
        }

        public IEnumerable<string> GetLoyaltyCards(object id)
        {
            // Only the card numbers, as strings, for the given customer Id.
            return GetList<string>(SELECT_LOYALTY_CARDS, SQLiteQueryParameter.Single("Id", id));
        }

        public Customer FindByLoyaltyCard(string loyaltyCardNumber)
        {
            return Get(SELECT_BY_LOYALTY_CARD, SQLiteQueryParameter.Single("Number", loyaltyCardNumber), customerRowMapper);
        }

        public bool HasCustomers()
        {
            return Get<bool>(HAS_CUSTOMERS);
        }

        /// <summary>
        /// Another customer with the same name, tax number, email or phone number; blank values
        /// match nothing.
        /// </summary>
        public Customer FindSimilar(Customer customer)
        {
            // A null Id, for a customer not yet saved, makes the query compare against all
            // customers. Get maps one matching row with CustomerRowMapper.
            return Get(SELECT_SIMILAR_CUSTOMER, new[] {
                new SQLiteQueryParameter("Id", customer.Id),
                new SQLiteQueryParameter("Name", StringHelper.TrimToNull(customer.Name)),
                new SQLiteQueryParameter("TaxNumber", StringHelper.TrimToNull(customer.TaxNumber)),
                new SQLiteQueryParameter("Email", StringHelper.TrimToNull(customer.Email)),
                new SQLiteQueryParameter("PhoneNumber", StringHelper.TrimToNull(customer.PhoneNumber)) }, customerRowMapper);
        }

        /// <summary>
        /// Updates the customer found by code, else by name, and inserts the others, all in one
        /// transaction; discounts and loyalty cards are not touched.
        /// </summary>
        public void Import(IEnumerable<Customer> customers)
        {
            // One transaction spans the whole batch, and the customer objects are changed in
            // place, their Id set to whatever the lookups below return.
            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                foreach (var customer in customers)
                {
                    var parameters = GetQueryArguments(customer);

                    // An empty or null code skips the code lookup, so Id keeps whatever value the
                    // customer came with.
                    if (!string.IsNullOrEmpty(customer.Code))
                    {
                        customer.Id = connector.SelectValue<object>(GET_ID_BY_CODE, SQLiteQueryParameter.Single("Code", customer.Code), connection);
                    }

                    // The name is tried only while Id is still null, so a preset Id with an empty
                    // code is used as it is for the update.
                    if (customer.Id == null)
                    {
                        customer.Id = connector.SelectValue<object>(GET_ID_BY_NAME, SQLiteQueryParameter.Single("Name", customer.Name), connection);
                    }

                    if (customer.Id != null)
                    {
                        parameters.Add(new SQLiteQueryParameter("Id", customer.Id));

                        // Only customer columns change; the discount and card rows of the matched
                        // customer stay.
                        connector.Execute(UPDATE_CSV_CUSTOMER, parameters, connection);
                    }
                    else
                    {
                        // The generated Id is not read back, so an inserted customer's Id stays as
                        // the lookups left it.
                        connector.Execute(INSERT_CSV_CUSTOMER, parameters, connection);
                    }
                }
            });
        }
    }
}
