/*
 * Feeds the Pro row mappers and extractors hand-built rows through an in-memory DataTableReader
 * and checks the objects they build. Row places values at given column indexes of a fixed-width
 * row and fills every other column with DBNull. Rows turns a set of such rows into a reader over a
 * table of untyped columns. The single-row mappers need reader.Read() before Map. The extractors
 * are handed the unread reader and combine several rows into one object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Pro.Data.RowMappers;
using Brinevex.Pos.PriceLists.Pro.Data.RowMappers;
using Brinevex.Pos.StockControl.Networking.Data.RowMappers;
using Xunit;

namespace Brinevex.Tests.Networking
{
    /// <summary>
    /// The Pro row mappers read rows in the column order of the Pro repositories' SELECT lists.
    /// </summary>
    public class ProRowMapperTests
    {
        [Fact]
        public void CustomerRowMapperReadsTheCustomerRepositoryColumns()
        {
            // Any column not listed stays DBNull. Column 23 is given null explicitly, which Row
            // also stores as DBNull, so DateUpdated is expected to map to null.
            var reader = Rows(Row(24, (0, 5), (1, "C-5"), (2, "Acme"), (3, "TX-1"), (4, "Main St"), (7, "P-9"), (9, "1000"), (10, "Ljubljana"),
                (12, 3), (13, "SI"), (14, "Slovenia"), (15, "shop@acme.test"), (16, "555"), (17, true), (18, true), (19, false), (20, 30), (21, true),
                (22, new DateTime(2024, 1, 2)), (23, null)));
            // Map reads the current row, so the reader must first be moved onto the first row.
            reader.Read();

            var customer = new CustomerRowMapper().Map(reader);

            Assert.Equal(("C-5", "Acme", "TX-1", "Main St", "P-9", "1000", "Ljubljana"), (customer.Code, customer.Name, customer.TaxNumber, customer.StreetName, customer.PlotIdentification, customer.PostalCode, customer.City));
            Assert.Equal(("SI", "Slovenia"), (customer.Country.Code, customer.Country.Name));
            Assert.Equal(("shop@acme.test", "555", 30), (customer.Email, customer.PhoneNumber, customer.DueDatePeriod));
            Assert.True(customer.IsEnabled && customer.IsCustomer && !customer.IsSupplier && customer.IsTaxExempt);
            Assert.Equal(new DateTime(2024, 1, 2), customer.DateCreated);
            Assert.Null(customer.DateUpdated);
        }

        [Fact]
        public void DocumentExtractorBuildsOneDocumentFromItsItemAndTaxRows()
        {
            var date = new DateTime(2024, 3, 5);
            (int, object)[] document =
            {
                (0, 10), (1, "2024-7"), (2, 4), (3, 5), (4, "Acme"), (5, "O-1"), (6, date), (7, date), (8, 12.2m), (10, date), (11, date),
                (12, 100), (13, 2m), (14, 0m), (15, 0m), (17, 6.1m), (18, 1), (19, "A"), (20, "VAT"), (21, 22m), (22, false), (23, false),
                (24, 50), (25, "Cola"), (26, "P-50"), (27, false), (28, true), (29, false), (30, "pcs"), (31, 7), (32, "Cash"),
                (37, 2), (38, "INV"), (39, "Invoice"), (40, (int)StockDirection.Out), (41, 0), (43, 1), (44, "Shop"), (45, "Ana"), (46, "Novak"),
                (47, 2), (48, "Sales"), (51, date), (52, 0), (53, 0m), (54, 0), (55, (int)PaidStatus.Paid), (59, 1m), (60, 6.1m), (61, true),
                (62, 3), (63, "POS 3"), (64, 0), (65, 0), (66, 0), (67, "Sales"), (68, "Invoice"), (69, 1m), (75, 8), (76, "SI"), (77, "Slovenia"),
                (79, 1), (80, "A"), (81, "VAT"), (82, 22m), (83, false), (84, false)
            };
            // The second row copies every column of the first below 79 and replaces the product
            // tax columns 79 to 84. Both rows therefore describe the same document and item and
            // differ only in the product's tax.
            var secondProductTax = document.Where(x => x.Item1 < 79).Concat(new (int, object)[] { (79, 2), (80, "R"), (81, "Return"), (82, 0.1m), (83, true), (84, false) });

            var doc = new DocumentExtractor().Extract(Rows(Row(85, document), Row(85, secondProductTax.ToArray()))).Single();

            Assert.Equal(("2024-7", "O-1", 12.2m, PaidStatus.Paid), (doc.Number, doc.OrderNumber, doc.Total, doc.PaidStatus));
            Assert.Equal(("Acme", "Slovenia", "Ana Novak"), (doc.Customer.Name, doc.Customer.Country.Name, doc.User.FirstName + " " + doc.User.LastName));
            Assert.Equal(("Invoice", "Sales", "Shop", "POS 3"), (doc.DocumentType.Name, doc.DocumentType.DocumentCategory.Name, doc.Warehouse.Name, doc.CashRegister.Name));
            // Both rows repeat the item and its tax columns, yet the item is expected once with
            // one tax. The product instead collects the differing tax of each row in row order:
            // VAT, then Return.
            var item = doc.Items.Single();
            Assert.Equal((2m, 6.1m, "Cola", "pcs", 7), (item.Quantity, item.Price, item.Product.Name, item.Product.MeasurementUnit.Name, item.Product.PLU));
            Assert.Equal(22m, item.Taxes.Single().Rate);
            Assert.Equal(new[] { "VAT", "Return" }, item.Product.Taxes.Select(x => x.Name));
        }

        [Fact]
        public void OrderExtractorBuildsTheOrderOfTheOrderRepositoryRows()
        {
            (int, object)[] order =
            {
                (0, 1), (1, "3"), (2, 4), (3, 0m), (4, 0), (5, 20), (6, 1), (7, 2m), (8, 2.5m), (9, true), (10, 0m), (11, 0), (12, false), (13, new DateTime(2024, 3, 5)),
                (14, 50), (15, 6), (16, "Cola"), (17, "P-50"), (18, 7), (19, 2.5m), (20, "pcs"), (21, false), (22, false), (23, false), (24, true),
                (25, 1), (26, "VAT"), (27, 22m), (28, "A"), (29, false), (30, false), (31, 1m), (34, 5), (35, "Acme"), (36, true),
                (37, (int)DiscountAppliedType.CustomerDiscount)
            };

            // The discount type is supplied as an int cast of
            // DiscountAppliedType.CustomerDiscount, so the extractor is expected to read it as a
            // number.
            var result = new OrderExtractor().Extract(Rows(Row(38, order))).Single();

            Assert.Equal(("3", "Acme"), (result.OrderNumber, result.Customer.Name));
            Assert.True(result.IsTaxExemptionApplied && result.IsCustomerDiscountSet);
            // Single on the order itself gives its one item, because the order is a collection of
            // items.
            var item = result.Single();
            Assert.Equal((2m, 2.5m, "Cola", 6), (item.Quantity, item.Price, item.Product.Name, item.Product.Group.Id));
            Assert.Equal("VAT", item.Product.Taxes.Single().Name);
            // The item's own tax list is expected to be empty even though its product carries VAT.
            Assert.Empty(item.Taxes);
        }

        [Fact]
        public void PosPrinterRowMapperKeepsTheFractionOfTheMarginsAndFontSize()
        {
            // The margins and font size carry fractions (0.75, 10.25, 87.5), so a mapper that
            // rounded them to whole numbers would fail the assertion below.
            var reader = Rows(Row(24, (0, 1), (1, "Receipt"), (2, 48), (5, 3), (6, true), (7, false), (8, true), (10, 0), (11, 0), (12, true), (13, 0), (14, 1),
                (15, 0), (16, 0), (17, 2.5), (18, 0.75), (19, 2.5), (20, 10.25), (21, false), (23, 87.5)));
            reader.Read();

            var settings = new PosPrinterRowMapper().Map(reader);

            // 2.5, 0.75, 10.25 and 87.5 are exact binary fractions, so comparing the floats for
            // equality is exact.
            Assert.Equal((2.5f, 0.75f, 2.5f, 10.25f, 87.5f), (settings.LeftMargin, settings.TopMargin, settings.RightMargin, settings.BottomMargin, settings.FontSizePercent));
        }

        [Fact]
        public void PrintStationConfigurationMapperReadsTheStationAndItsPrinterSelection()
        {
            // Column 4, the only null column, is stored as DBNull, and the selection's PrinterName
            // is expected to come back as null.
            var reader = Rows(Row(6, (0, 4), (1, "Kitchen"), (2, 9), (3, "Kitchen printer"), (4, null), (5, true)));
            reader.Read();

            var configuration = new PrintStationPrinterSelectionConfigurationMapper().Map(reader);

            // The ids are cast to int so that the tuple types match the int literals.
            Assert.Equal((4, "Kitchen", "Kitchen printer"), ((int)configuration.PrintStation.Id, configuration.PrintStation.Name, configuration.Key));
            Assert.Equal((9, "Kitchen printer", null, true), ((int)configuration.Selection.Id, configuration.Selection.Key, configuration.Selection.PrinterName, configuration.Selection.IsEnabled));
        }

        [Fact]
        public void StockControlRuleMapperReadsTheRuleOfAProductWithOrWithoutASupplier()
        {
            // The second row leaves column 2 as DBNull. In the first row that column holds the
            // supplier id (5), so Map is expected to give no Supplier at all for the second row.
            var reader = Rows(Row(7, (0, 1), (1, 50), (2, 5), (3, 10), (4, 24.5m), (5, true), (6, 3)), Row(7, (0, 2), (1, 51), (3, 0), (4, 0), (5, false), (6, 0)));
            var mapper = new StockControlRuleRowMapper();

            // One mapper instance is reused, and each Read advances to the next row before Map.
            reader.Read();
            var rule = mapper.Map(reader);
            reader.Read();
            var withoutSupplier = mapper.Map(reader);

            Assert.Equal((50, 5, 10m, 24.5m, true, 3m), ((int)rule.Product.Id, (int)rule.Supplier.Id, rule.ReorderPoint, rule.PreferredQuantity, rule.IsLowStockWarningEnabled, rule.LowStockWarningQuantity));
            Assert.Null(withoutSupplier.Supplier);
        }

        [Fact]
        public void PriceListItemExtractorGivesOneItemAProductWithItsBarcodesAndTaxesOnce()
        {
            (int, object)[] Item(string barcode, int taxId) => new (int, object)[]
            {
                (0, 9), (1, 50), (2, "P-50"), (3, "Cola"), (4, 1.5m), (5, true), (6, 20m), (7, 2.5m), (8, taxId), (9, 22m), (10, false), (11, false), (13, barcode)
            };

            // Three rows for price list item 9 have barcodes "ab1", "AB1" and "c2" and tax ids 1,
            // 2 and 1. The expected result keeps only "ab1" and "c2", so barcodes that differ only
            // in case count as duplicates. Taxes 1 and 2 are each kept once, in first-seen order.
            var item = new PriceListItemExtractor().Extract(Rows(Row(14, Item("ab1", 1)), Row(14, Item("AB1", 2)), Row(14, Item("c2", 1)))).Single();

            Assert.Equal(("Cola", 2.5m, 20m), (item.Product.Name, item.Price, item.Markup));
            // With column 12 left as DBNull, the product is expected to carry no group.
            Assert.Null(item.Product.Group);
            Assert.Equal(new[] { "ab1", "c2" }, item.Product.Barcodes.Select(x => x.Value));
            Assert.Equal(new object[] { 1, 2 }, item.Product.Taxes.Select(x => x.Id));
        }

        /// <summary>
        /// Builds a row of width cells that are all DBNull except the listed index/value pairs. A
        /// null value is also stored as DBNull, the form DataTable uses for missing values. For
        /// example, Row(3, (1, "x")) gives [DBNull, "x", DBNull]. An index at or beyond width
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static object[] Row(int width, params (int, object)[] values)
        {
            var row = Enumerable.Repeat<object>(DBNull.Value, width).ToArray();

            foreach (var (index, value) in values)
            {
                row[index] = value ?? DBNull.Value;
            }

            return row;
        }

        /// <summary>
        /// The column count is taken from the first row, so rows must not be empty. The columns are
        /// typed object, so any value, including DBNull, is stored as given.
        /// </summary>
        private static DataTableReader Rows(params object[][] rows)
        {
            var table = new DataTable();

            for (var i = 0; i < rows[0].Length; i++)
            {
                table.Columns.Add("C" + i, typeof(object));
            }

            foreach (var row in rows)
            {
                table.Rows.Add(row);
            }

            // CreateDataReader returns a reader positioned before the first row, which is why the
            // single-row tests call Read before mapping.
            return table.CreateDataReader();
        }
    }
}
