/*
 * Stores and loads customer records in SQL Server, together with each customer's discount rows and
 * loyalty card numbers. Read methods pass a fixed query and named parameters to the base
 * repository's Get and GetList, and a row mapper turns the result rows into Customer or
 * CustomerDiscount objects. Insert, Update and Import each open their own connection and
 * transaction and pass that transaction to every Connector call. They commit only after every
 * statement has succeeded, and otherwise roll back and rethrow. Insert and Update rewrite a
 * customer's discount and loyalty card rows by deleting all existing rows and inserting the
 * current collections.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Networking.Data
{
    /// <summary>
    /// Query text is built once into static fields. Several queries append a WHERE, JOIN or ORDER
    /// BY suffix to _SELECT_COLUMNS, so that text must keep ending with its FROM clause.
    /// </summary>
    public class CustomerRepository : EntityRepository<Customer>
    {
        /// <summary>
        /// The logger is keyed on the type found through reflection on the current method, which is
        /// CustomerRepository.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the shared column list and FROM clause for every customer read. The LEFT JOIN
        /// keeps customers that have no CountryId; for them the CN columns come back null. Any
        /// column added here reaches All, GetEnabledCustomers, GetById, FindByLoyaltyCard and
        /// FindSimilar at once, because all five append to this text and read rows through
        /// customerRowMapper.
        /// </summary>
        private static string _SELECT_COLUMNS = @"  SELECT  C.Id,
                                                            C.Code,
                                                            C.Name,
                                                            C.TaxNumber,
                                                            C.StreetName,
                                                            C.AdditionalStreetName,
                                                            C.BuildingNumber,
                                                            C.PlotIdentification,
                                                            C.CitySubdivisionName,
                                                            C.PostalCode,
                                                            C.City,
                                                            C.CountrySubentity,
                                                            CN.Id, 
                                                            CN.Code,
                                                            CN.Name,
                                                            C.Email,
                                                            C.PhoneNumber,
                                                            C.IsEnabled,
                                                            C.IsCustomer,
                                                            C.IsSupplier,
                                                            C.DueDatePeriod, 
                                                            C.IsTaxExempt, 
                                                            C.DateCreated,
                                                            C.DateUpdated
                                                    FROM    Customer AS C LEFT JOIN Country CN ON CN.Id = C.CountryId ";

        /// <summary>
        /// This query has no filter, so disabled customers are included. Rows come back sorted by
        /// name.
        /// </summary>
        private static readonly string GET_ALL_CUSTOMERS =
                                            $"{_SELECT_COLUMNS} ORDER BY C.Name";

        private static readonly string GET_ALL_ENABLED_CUSTOMERS_BY_CUSTOMER_AND_SUPLIER_FLAG =
                                            $"{_SELECT_COLUMNS} WHERE C.IsEnabled=1 AND ((@IsCustomer=1 AND C.IsCustomer=@IsCustomer) OR (@IsSupplier =1 AND C.IsSupplier=@IsSupplier)) ORDER BY C.Name";
        private static readonly string GET_CUSTOMER_BY_ID =
                                             $"{_SELECT_COLUMNS} WHERE C.Id=@id";

        private static readonly string INSERT_CUSTOMER = @"INSERT INTO [Customer]
                                                                           ([Code]
                                                                           ,[Name]
                                                                           ,[TaxNumber]
                                                                           ,[PostalCode]
                                                                           ,[City]
                                                                           ,[CountryId]
                                                                           ,[Email]
                                                                           ,[PhoneNumber]
                                                                           ,[IsEnabled]
                                                                           ,[IsCustomer]
                                                                           ,[IsSupplier]
                                                                           ,[DueDatePeriod]
                                                                           ,[DateCreated]
                                                                           ,[DateUpdated]
                                                                           ,[StreetName]
                                                                           ,[AdditionalStreetName]
                                                                           ,[BuildingNumber]
                                                                           ,[PlotIdentification]
                                                                           ,[CitySubdivisionName]
                                                                           ,[CountrySubentity]
                                                                           ,[IsTaxExempt])
                                                                     OUTPUT INSERTED.[Id] 
                                                                     VALUES
                                                                           (@Code
                                                                           ,@Name
                                                                           ,@TaxNumber
                                                                           ,@PostalCode
                                                                           ,@City
                                                                           ,@CountryId
                                                                           ,@Email
                                                                           ,@PhoneNumber
                                                                           ,@IsEnabled
                                                                           ,@IsCustomer
                                                                           ,@IsSupplier
                                                                           ,@DueDatePeriod
                                                                           ,@CurrentDate
                                                                           ,@CurrentDate
                                                                           ,@StreetName
                                                                           ,@AdditionalStreetName
                                                                           ,@BuildingNumber
                                                                           ,@PlotIdentification
                                                                           ,@CitySubdivisionName
                                                                           ,@CountrySubentity
                                                                           ,@IsTaxExempt)";

        private static readonly string UPDATE_CUSTOMER = @"UPDATE [Customer]
                                                           SET [Code] = @Code
                                                              ,[Name] = @Name
                                                              ,[TaxNumber] = @TaxNumber
                                                              ,[PostalCode] = @PostalCode
                                                              ,[City] = @City
                                                              ,[CountryId] = @CountryId
                                                              ,[Email] = @Email
                                                              ,[PhoneNumber] = @PhoneNumber
                                                              ,[IsEnabled] = @IsEnabled
                                                              ,[IsCustomer] = @IsCustomer
                                                              ,[IsSupplier] = @IsSupplier
                                                              ,[DueDatePeriod] = @DueDatePeriod
                                                              ,[DateUpdated] = @CurrentDate
                                                              ,[StreetName] = @StreetName
                                                              ,[AdditionalStreetName] = @AdditionalStreetName
                                                              ,[BuildingNumber] = @BuildingNumber
                                                              ,[PlotIdentification] = @PlotIdentification
                                                              ,[CitySubdivisionName] = @CitySubdivisionName
                                                              ,[CountrySubentity] = @CountrySubentity
                                                              ,[IsTaxExempt] = @IsTaxExempt
                                                         WHERE Id=@ID";

        /// <summary>
        /// Three UNION ALL branches return Type, Uid, Value and a display name, in that order. A
        /// Type 1 row with Uid 0 is labelled with the literal 'Products'. Type 1 rows are joined to
        /// ProductGroup for the group name, and Type 0 rows are joined to Product for the product
        /// name. Rows whose Uid matches no group or product drop out of the join branches.
        /// </summary>
        private static readonly string SELECT_CUSTOMER_DISCOUNTS =
                    @"   SELECT D.Type, D.Uid, D.Value, 'Products' FROM CustomerDiscount D WHERE D.CustomerId=@id AND D.Uid = 0 AND D.Type = 1
                                                                        UNION ALL
                                                                        SELECT D.Type, D.Uid, D.Value, G.Name FROM CustomerDiscount D INNER JOIN ProductGroup G ON G.Id = D.Uid AND D.Type = 1 WHERE D.CustomerId=@id
                                                                        UNION ALL
                                                                        SELECT D.Type, D.Uid, D.Value, P.Name FROM CustomerDiscount D INNER JOIN Product P ON P.Id = D.Uid AND D.Type = 0 WHERE D.CustomerId=@id";


        /// <summary>
        /// The suffix is appended to the end of the text, so the Uid condition attaches to the
        /// WHERE of the last UNION ALL branch, the Type 0 product branch.
        /// </summary>
        private static readonly string SELECT_CUSTOMER_DISCOUNTS_BY_PRODUCT_ID = $"{SELECT_CUSTOMER_DISCOUNTS} AND Uid=@ProductId";

        private static readonly string DELETE_CUSTOMER_DISCOUNTS = "DELETE FROM CustomerDiscount WHERE CustomerId=@Id";
        private static readonly string INSERT_CUSTOMER_DISCOUNT = "INSERT INTO CustomerDiscount (CustomerId, Type, Uid, Value) VALUES (@CustomerId, @Type, @Id, @Value)";

        /// <summary>
        /// The three loyalty card statements are keyed on CustomerId. Card numbers are stored as
        /// plain rows with no ordering column.
        /// </summary>
        private static readonly string SELECT_LOYALTY_CARDS = "SELECT CardNumber FROM LoyaltyCard WHERE CustomerId=@Id";
        private static readonly string DELETE_LOYALTY_CARDS = "DELETE FROM LoyaltyCard WHERE CustomerId=@Id";
        private static readonly string INSERT_LOYALTY_CARDS = "INSERT INTO LoyaltyCard (CustomerId, CardNumber) VALUES (@CustomerId, @CardNumber)";

        /// <summary>
        /// Returns a single BIT that is 1 only when some Customer row has an Id greater than 1. A
        /// table that holds only the row with Id 1 gives false.
        /// </summary>
        private static readonly string HAS_CUSTOMERS = "SELECT CAST(CASE WHEN EXISTS (SELECT TOP 1 1 FROM Customer WHERE Id > 1) THEN 1 ELSE 0 END AS BIT)";

        /// <summary>
        /// Import uses this and the code lookup below, run inside its own transaction, to decide
        /// between an update and an insert.
        /// </summary>
        private static readonly string GET_ID_BY_NAME = "SELECT Id FROM Customer WHERE Name=@Name";
        private static readonly string GET_ID_BY_CODE = "SELECT Id FROM Customer WHERE Code=@Code";

        /// <summary>
        /// The INNER JOIN returns only customers that own the given card number.
        /// </summary>
        private static readonly string SELECT_BY_LOYALTY_CARD =
                                            $"{_SELECT_COLUMNS} INNER JOIN LoyaltyCard L ON L.CustomerId = C.Id WHERE L.CardNumber=@number";

        private static readonly string SELECT_SIMILAR_CUSTOMER =
                                            $@"{_SELECT_COLUMNS} 
                                    WHERE (@Id IS NULL OR C.Id <> @Id) 
                                    AND 
                                    (
                                        C.Name = @Name
                                        OR (@TaxNumber IS NOT NULL AND C.TaxNumber = @TaxNumber) 
                                        OR (@Email IS NOT NULL AND C.Email=@Email) 
                                        OR (@PhoneNumber IS NOT NULL AND C.PhoneNumber=@PhoneNumber)
                                    )";

        private static readonly string INSERT_CSV_CUSTOMER =
                                            @"INSERT INTO Customer (Code, Name, TaxNumber, StreetName, AdditionalStreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, CountrySubentity, PostalCode, City, CountryId, Email, PhoneNumber, IsEnabled, IsCustomer, IsTaxExempt, DateCreated, DateUpdated) VALUES 
                                    (@Code, @Name, @TaxNumber, @StreetName, @AdditionalStreetName, @BuildingNumber, @PlotIdentification, @CitySubdivisionName, @CountrySubentity, @PostalCode, @City, @CountryId, @Email, @PhoneNumber, @IsEnabled, @IsCustomer, @IsTaxExempt, @DateUpdated, @DateUpdated)";

        /// <summary>
        /// This is the import update. It leaves DateCreated, IsSupplier and DueDatePeriod
        /// unchanged.
        /// </summary>
        private static readonly string UPDATE_CSV_CUSTOMER =
                                            @"UPDATE Customer SET Code=@Code, Name=@Name, TaxNumber=@TaxNumber, StreetName=@StreetName, AdditionalStreetName=@AdditionalStreetName, BuildingNumber=@BuildingNumber, PlotIdentification=@PlotIdentification, CitySubdivisionName=@CitySubdivisionName, CountrySubentity=@CountrySubentity, PostalCode=@PostalCode, City=@City, CountryId=@CountryId, Email=@Email, PhoneNumber=@PhoneNumber, IsEnabled=@IsEnabled, IsCustomer=@IsCustomer, IsTaxExempt=@IsTaxExempt, DateUpdated=@DateUpdated WHERE Id=@Id";

        /// <summary>
        /// Both mappers are static and shared by every call on this repository.
        /// </summary>
        private static readonly CustomerRowMapper customerRowMapper = new CustomerRowMapper();

        private static readonly CustomerDiscountRowMapper customerDiscountRowMapper = new CustomerDiscountRowMapper();

        // Helper to create query parameters for insert/update
        private static List<QueryParameter> GetQueryArguments(Customer customer)
        {
            // The keys match the @-names in INSERT_CUSTOMER and UPDATE_CUSTOMER; Update adds Id
            // afterwards. Country?.Id sends null when no Country is set, which stores a null
            // CountryId. DateTime.Now is read once per call, so an insert gets the same value for
            // DateCreated and DateUpdated.
            return new List<QueryParameter>
            {
                new QueryParameter("Code", customer.Code),
                new QueryParameter("Name", customer.Name),
                new QueryParameter("TaxNumber", customer.TaxNumber),
                new QueryParameter("StreetName", customer.StreetName),
                new QueryParameter("AdditionalStreetName", customer.AdditionalStreetName),
                new QueryParameter("BuildingNumber", customer.BuildingNumber),
                new QueryParameter("PlotIdentification", customer.PlotIdentification),
                new QueryParameter("CitySubdivisionName", customer.CitySubdivisionName),
                new QueryParameter("PostalCode", customer.PostalCode),
                new QueryParameter("City", customer.City),
                new QueryParameter("CountrySubentity", customer.CountrySubentity),
                new QueryParameter("CountryId", customer.Country?.Id),
                new QueryParameter("Email", customer.Email),
                new QueryParameter("PhoneNumber", customer.PhoneNumber),
                new QueryParameter("IsEnabled", customer.IsEnabled),
                new QueryParameter("IsCustomer", customer.IsCustomer),
                new QueryParameter("IsSupplier", customer.IsSupplier),
                new QueryParameter("DueDatePeriod", customer.DueDatePeriod),
                new QueryParameter("IsTaxExempt", customer.IsTaxExempt),                
                new QueryParameter("CurrentDate", DateTime.Now)
            };
        }

        /// <summary>
        /// Replaces a customer's discounts rather than merging them. The delete and the inserts run
        /// on the caller's transaction, so they commit or roll back together with the customer row.
        /// customer.Id must already be set.
        /// </summary>
        private void SetCustomerDiscount(Customer customer, Connector connector, System.Data.SqlClient.SqlTransaction transaction)
        {
            //delete existing
            connector.Execute(DELETE_CUSTOMER_DISCOUNTS, QueryParameter.Single("Id", customer.Id), transaction);

            // A null Discounts collection leaves the customer with no discount rows once the
            // delete above has run.
            if (customer.Discounts != null)
            {
                foreach (var discount in customer.Discounts)
                {
                    logger.Debug($"Set customer discount. Discount: ${discount.Value}%");

                    // A discount with no item id is stored with Uid 0. The discount query reads a
                    // Type 1 row with Uid 0 back under the 'Products' label.
                    connector.Execute(INSERT_CUSTOMER_DISCOUNT, new[] {
                        new QueryParameter("CustomerId", customer.Id),
                        new QueryParameter("Type", (int)discount.DiscountType),
                        new QueryParameter("Id", discount.ItemId ?? 0) ,
                        new QueryParameter("Value", discount.Value)
                    }, transaction);
                }
            }
        }

        /// <summary>
        /// Same delete-then-insert pattern as the discounts, on the caller's transaction, so the
        /// stored card set always equals the customer's current list.
        /// </summary>
        private void SetLoyaltyCards(Customer customer, Connector connector, System.Data.SqlClient.SqlTransaction transaction)
        {
            //delete existing
            connector.Execute(DELETE_LOYALTY_CARDS, QueryParameter.Single("Id", customer.Id), transaction);

            // Returning after the delete clears all stored cards. An empty list ends in the same
            // state.
            if (customer.LoyaltyCards == null)
            {
                return;
            }

            foreach (var loyaltyCard in customer.LoyaltyCards)
            {
                // One row per card number. Repeated numbers in the list produce repeated rows.
                connector.Execute(INSERT_LOYALTY_CARDS, new[] {
                    new QueryParameter("CustomerId", customer.Id),
                    new QueryParameter("CardNumber", loyaltyCard)
                }, transaction);
            }
        }

        /// <summary>
        /// Returns every customer, enabled or not, sorted by name.
        /// </summary>
        public override IEnumerable<Customer> All()
        {
            return base.GetList(GET_ALL_CUSTOMERS, customerRowMapper);
        }

        public IEnumerable<Customer> GetEnabledCustomers(bool suppliers, bool customers)
        {
            // The booleans are sent as 1 or 0 because the query compares each parameter with 1 and
            // with the row's flag column.
            return base.GetList(GET_ALL_ENABLED_CUSTOMERS_BY_CUSTOMER_AND_SUPLIER_FLAG, new[] {
                new QueryParameter("IsCustomer", customers ? 1 : 0),
                new QueryParameter("IsSupplier", suppliers ? 1 : 0)
            }, customerRowMapper);
        }

        /// <summary>
        /// Returns true only when the insert yields a positive Id. The customer row, its discounts
        /// and its cards are written in one transaction, so a failure in any child write also
        /// removes the new customer row.
        /// </summary>
        public override bool Insert(Customer customer)
        {
            // Connector runs the statements, while the SqlConnection opened here owns the
            // transaction that every statement is passed. Both use Connector.ConnectionString.
            using (var connector = new Connector())
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            List<QueryParameter> parameters = GetQueryArguments(customer);

                            var customerId = connector.SelectValue<int>(INSERT_CUSTOMER, parameters, null, transaction);

                            // When no positive Id comes back, the child writes are skipped, the
                            // transaction still commits, and the method returns false.
                            if (customerId > 0)
                            {
                                // The Id has to be set before the child writes, because they key
                                // their rows on customer.Id.
                                customer.Id = customerId;

                                this.SetCustomerDiscount(customer, connector, transaction);
                                this.SetLoyaltyCards(customer, connector, transaction);
                            }

                            transaction.Commit();

                            return customerId > 0;
                        }
                        catch (Exception ex)
                        {
                            // A failed rollback is only logged, so the exception that propagates
                            // is the original one. The bare throw keeps its stack trace.
                            logger.Error(ex);

                            // Attempt to roll back the transaction
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (Exception rollbackEx)
                            {
                                logger.Error("Error occured while trying to rollback transaction", rollbackEx);
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the customer row, then replaces its discounts and cards, all in one transaction.
        /// No affected-row count is checked, so an Id that matches no row still runs the child
        /// statements and commits.
        /// </summary>
        public void Update(Customer customer)
        {
            using (var connector = new Connector())
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            List<QueryParameter> parameters = GetQueryArguments(customer);

                            // Added after the shared list because only the UPDATE statement uses
                            // @ID.
                            parameters.Add(new QueryParameter("Id", customer.Id));

                            connector.Execute(UPDATE_CUSTOMER, parameters, transaction);

                            // The child rewrites follow the row update inside the same
                            // transaction, so a failure here also undoes the field changes.
                            this.SetCustomerDiscount(customer, connector, transaction);
                            this.SetLoyaltyCards(customer, connector, transaction);

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Same handling as Insert: log the error, try to roll back, log any
                            // rollback failure, then rethrow the original exception.
                            logger.Error(ex);

                            // Attempt to roll back the transaction
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (Exception rollbackEx)
                            {
                                logger.Error("Error occured while trying to rollback transaction", rollbackEx);
                            }
                            throw;
                        }
                    }
                }
            }
        }

        public override Customer GetById(object id)
        {
            // The id is passed through as an object, so any type the query accepts for C.Id can be
            // used.
            return base.Get(GET_CUSTOMER_BY_ID, QueryParameter.Single("id", id), customerRowMapper);
        }

        /// <summary>
        /// Reads the three-branch discount list for customer.Id; customer must not be null.
        /// </summary>
        public IEnumerable<CustomerDiscount> GetDiscounts(Customer customer)
        {
            return base.GetList(SELECT_CUSTOMER_DISCOUNTS, QueryParameter.Single("id", customer.Id), customerDiscountRowMapper);
        }

        public IEnumerable<CustomerDiscount> GetDiscounts(object customerId, object productId)
        {
            // Only the product branch of the discount query is narrowed to ProductId. The other
            // two branches still return all of this customer's Type 1 discounts.
            return base.GetList(SELECT_CUSTOMER_DISCOUNTS_BY_PRODUCT_ID, new[]
            {
                new QueryParameter("Id", customerId),
                new QueryParameter("ProductId", productId)
            }, customerDiscountRowMapper);
        }

        public IEnumerable<string> GetLoyaltyCards(object id)
        {
            // GetList<string> reads the single CardNumber column as one string per row.
            return base.GetList<string>(SELECT_LOYALTY_CARDS, QueryParameter.Single("Id", id));
        }

        public Customer FindByLoyaltyCard(string loyaltyCardNumber)
        {
            // Goes through the card join, so a number that belongs to no customer finds no row.
            return base.Get(SELECT_BY_LOYALTY_CARD, QueryParameter.Single("Number", loyaltyCardNumber), customerRowMapper);
        }

        public bool HasCustomers()
        {
            // Runs the EXISTS query with no parameters and reads its BIT as a bool.
            return base.Get<bool>(HAS_CUSTOMERS);
        }

        public Customer FindSimilar(Customer customer)
        {
            // The Id is sent as it stands, so a customer without an Id is compared with every row.
            // The text fields go through StringHelper.TrimToNull before binding, and the query's
            // IS NOT NULL guards skip any field that ends up null.
            return base.Get(SELECT_SIMILAR_CUSTOMER, new[]
            {
                new QueryParameter("Id", customer.Id),
                new QueryParameter("Name", StringHelper.TrimToNull(customer.Name)),
                new QueryParameter("TaxNumber", StringHelper.TrimToNull(customer.TaxNumber)),
                new QueryParameter("Email", StringHelper.TrimToNull(customer.Email)),
                new QueryParameter("PhoneNumber", StringHelper.TrimToNull(customer.PhoneNumber)),
            }, customerRowMapper);
        }

        /// <summary>
        /// Merges a batch of customers in one transaction: each existing match is updated and each
        /// new customer is inserted. Any failure rolls back the whole batch.
        /// </summary>
        public void Import(IEnumerable<Customer> customers)
        {
            using (var connector = new Connector())
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (var customer in customers)
                            {
                                // The flags are sent as 1 or 0, and one DateTime.Now per customer
                                // fills the date parameters.
                                List<QueryParameter> parameters = new List<QueryParameter>
                                {
                                    new QueryParameter("Code", customer.Code),
                                    new QueryParameter("Name", customer.Name),
                                    new QueryParameter("TaxNumber", customer.TaxNumber),
                                    new QueryParameter("StreetName", customer.StreetName),
                                    new QueryParameter("AdditionalStreetName", customer.AdditionalStreetName),
                                    new QueryParameter("BuildingNumber", customer.BuildingNumber),
                                    new QueryParameter("PlotIdentification", customer.PlotIdentification),
                                    new QueryParameter("CitySubdivisionName", customer.CitySubdivisionName),
                                    new QueryParameter("PostalCode", customer.PostalCode),
                                    new QueryParameter("City", customer.City),
                                    new QueryParameter("CountrySubentity", customer.CountrySubentity),
                                    new QueryParameter("CountryId", customer.Country?.Id),
                                    new QueryParameter("DateUpdated", DateTime.Now),
                                    new QueryParameter("Email", customer.Email),
                                    new QueryParameter("PhoneNumber", customer.PhoneNumber),
                                    new QueryParameter("IsEnabled", customer.IsEnabled ? 1 : 0),
                                    new QueryParameter("IsCustomer", customer.IsCustomer ? 1 : 0),
                                    new QueryParameter("IsTaxExempt", customer.IsTaxExempt ? 1 : 0),
                                };

                                // The code lookup runs first and overwrites customer.Id with its
                                // result. When Code is empty, any Id the customer already carries
                                // is kept.
                                if (!String.IsNullOrEmpty(customer.Code))
                                {
                                    customer.Id = connector.SelectValue<object>(GET_ID_BY_CODE, QueryParameter.Single("Code", customer.Code), null, transaction);
                                }

                                // The name lookup runs only when the Id is still null. For
                                // example, a customer with code "A1" that matches no row falls
                                // back to an exact name match.
                                if (customer.Id == null)
                                {
                                    customer.Id = connector.SelectValue<object>(GET_ID_BY_NAME, QueryParameter.Single("Name", customer.Name), null, transaction);
                                }

                                // A found Id means an update in place; otherwise a new row is
                                // inserted. Ids assigned here stay on the passed-in objects after
                                // the method returns.
                                if (customer.Id != null)
                                {
                                    parameters.Add(new QueryParameter("Id", customer.Id));

                                    connector.Execute(UPDATE_CSV_CUSTOMER, parameters, transaction);
                                }
                                else
                                {
                                    connector.Execute(INSERT_CSV_CUSTOMER, parameters, transaction);
                                }
                            }

                            // The commit is reached only after every customer in the sequence has
                            // been written.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // The batch rolls back as a whole, so Id values already written onto
                            // earlier customer objects may point at rows that were never
                            // committed.
                            logger.Error(ex);

                            // Attempt to roll back the transaction
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (Exception rollbackEx)
                            {
                                logger.Error("Error occured while trying to rollback transaction", rollbackEx);
                            }
                            throw;
                        }
                    }
                }
            }
        }
    }
}
