/*
 * Tests the SQLite data layer on a temporary database file that each test gets new. The
 * constructor adds three items, and Dispose deletes the file. A nested repository opens the
 * protected query and command methods of DataRepository, which read rows through a row mapper, a
 * whole-result extractor or plain values. The tests cover parameters, list parameters, a failing
 * transaction, connecting to files, and entity insert, read and delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Brinevex.Data.SQLite;
using Xunit;

namespace Brinevex.Tests.Data
{
    public class SQLiteRepositoryTests : IDisposable
    {
        public class Item
        {
            /// <summary>
            /// Typed object, since it takes whatever SQLite returns for the key; an INTEGER column
            /// reads as a long, 3L in the test.
            /// </summary>
            public object Id { get; set; }
            public string Name { get; set; }
            public string Category { get; set; }
            public decimal Price { get; set; }
        }

        class ItemMapper : IRowMapper<Item>
        {
            /// <summary>
            /// Columns are read by position, so they must keep the order of the SELECT in Find.
            /// </summary>
            public Item Map(SQLiteDataReader record) => new Item { Id = record.GetValue(0), Name = record.GetString(1), Category = record.GetNullableString(2), Price = record.GetDecimalOrZero(3) };
        }

        class TotalsByCategory : IDataExtractor<KeyValuePair<string, decimal>>
        {
            public IEnumerable<KeyValuePair<string, decimal>> Extract(IDataReader reader)
            {
                var totals = new Dictionary<string, decimal>();
                while (reader.Read())
                {
                    var category = reader.GetNullableString(0) ?? "none";
                    // Sums prices per category, with null grouped under "none": tea 2.5 plus
                    // coffee 3 gives 5.5 for drink, and cake gives 4.25 for none.
                    totals[category] = totals.TryGetValue(category, out var sum) ? sum + reader.GetDecimal(1) : reader.GetDecimal(1);
                }
                return totals;
            }
        }

        class ItemRepository : DataRepository<Item>
        {
            public void Run(string sql, params SQLiteQueryParameter[] parameters) => Execute(sql, parameters);
            public void RunAll(params PreparedCommand[] commands) => Execute(commands);
            /// <summary>
            /// The parameter is named "name" against the :Name placeholder; the tests pass names in
            /// either case, as with "ids" against :Ids.
            /// </summary>
            public Item Find(string name) => Get("SELECT Id, Name, Category, Price FROM Item WHERE Name = :Name", SQLiteQueryParameter.Single("name", name), new ItemMapper());
            public List<string> Names(string sql, params SQLiteQueryParameter[] parameters) => GetList<string>(sql, parameters).ToList();
            public Dictionary<string, decimal> Totals() => GetList("SELECT Category, Price FROM Item", new TotalsByCategory()).ToDictionary(x => x.Key, x => x.Value);
            public long Count() => Get<long>("SELECT COUNT(*) FROM Item");
        }

        readonly string file = Path.GetTempFileName();
        readonly ItemRepository repository;

        public SQLiteRepositoryTests()
        {
            repository = new ItemRepository { DataFile = file };
            repository.Run("CREATE TABLE Item (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Category TEXT, Price DECIMAL)");
            // An INTEGER PRIMARY KEY takes the next row id, so tea, coffee and cake get Ids 1, 2
            // and 3, which later tests rely on.
            foreach (var item in new[] { ("tea", "drink", 2.5m), ("coffee", "drink", 3m), ("cake", null, 4.25m) })
            {
                repository.Run("INSERT INTO Item (Name, Category, Price) VALUES (:Name, :Category, :Price)",
                    new SQLiteQueryParameter("Name", item.Item1), new SQLiteQueryParameter("Category", item.Item2), new SQLiteQueryParameter("Price", item.Item3));
            }
        }

        public void Dispose() => File.Delete(file);

        [Fact]
        public void QueryWithAParameterIsMappedByTheRowMapper()
        {
            var cake = repository.Find("cake");

            Assert.Equal(3L, cake.Id);
            Assert.Null(cake.Category);
            Assert.Equal(4.25m, cake.Price);
            Assert.Null(repository.Find("soup"));
        }

        [Fact]
        public void ExtractorReadsEveryRowIntoOneResult()
        {
            var totals = repository.Totals();

            Assert.Equal(5.5m, totals["drink"]);
            Assert.Equal(4.25m, totals["none"]);
        }

        [Fact]
        public void FailingCommandInATransactionLeavesNothingWritten()
        {
            // The insert breaks the NOT NULL on Name, which SQLite reports as error 19, a
            // constraint failure. The count of 3 shows that the delete before it was rolled back
            // too.
            var error = Assert.Throws<SQLiteException>(() => repository.RunAll(
                new PreparedCommand("DELETE FROM Item"),
                new PreparedCommand("INSERT INTO Item (Name) VALUES (:Name)", SQLiteQueryParameter.Single("Name", null))));

            Assert.Equal(19, error.ErrorCode);
            Assert.Equal(3, repository.Count());
        }

        [Fact]
        public void ListParameterStandsForOnePlaceholderPerItem()
        {
            const string sql = "SELECT Name FROM Item WHERE Id IN (:Ids) ORDER BY Id";

            // The array stands for one placeholder per element, so Ids 1 and 3 give tea and cake;
            // an empty array matches nothing.
            Assert.Equal(new[] { "tea", "cake" }, repository.Names(sql, SQLiteQueryParameter.Single("ids", new[] { 1, 3 })));
            Assert.Empty(repository.Names(sql, SQLiteQueryParameter.Single("Ids", new int[0])));
        }

        [Fact]
        public void ConnectAcceptsADatabaseFileAndRefusesAnyOtherFile()
        {
            string text = Path.GetTempFileName();
            // Text in a file that is not a SQLite database, which Connect must refuse.
            File.WriteAllText(text, "not a database, only some text that fills the first page of the file");

            using (var connector = new Connector(text))
            {
                Assert.False(connector.Connect(text));
                Assert.True(connector.Connect(file));
                // After the second call the static ConnectionString names the database file.
                Assert.Contains(file, Connector.ConnectionString);
            }

            File.Delete(text);
        }

        [Fact]
        public void EntityRowsAreInsertedReadAndDeletedByPropertyName()
        {
            var bread = new Item { Name = "bread", Category = "bakery", Price = 1.2m };

            Assert.True(repository.Insert(bread));
            // Insert writes the new key back into the entity: the fourth row gets Id 4.
            Assert.Equal(4L, bread.Id);
            Assert.Equal("bakery", repository.GetById(4).Category);

            // Delete takes the key, so Id 1 removes tea.
            repository.Delete(1);

            Assert.Equal(new[] { "coffee", "cake", "bread" }, repository.All().Select(x => x.Name));
        }
    }
}
