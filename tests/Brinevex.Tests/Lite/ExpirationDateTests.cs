/*
 * Checks the expiration date service on a Lite test database. A product is saved and sold in a
 * quantity of 2 to get a document item. A date saved for that item is read back by the item's id.
 * Saving the same item again with no date clears it, and the lookup then gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ExpirationDate.Lite;
using Brinevex.Pos.ExpirationDate.Models;
using Brinevex.Pos.ExpirationDate.Persistence;
using Brinevex.Pos.ExpirationDate.Services.Impl;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    public class ExpirationDateTests
    {
        [Fact]
        public void ItemExpirationDateIsSavedReadBackAndClearedWithNoDate()
        {
            using (var db = new LiteDatabase())
            {
                var product = new Product { Name = "Milk", Price = 1m };
                new ProductService(db.File).Save(product);
                var item = new Sale(db.File).Insert(product, 2).Items.Single();
                // The repository class is found by its name in the module's assembly through
                // LiteModule, so it needn't be public.
                var service = new ExpirationDateService(LiteModule.Repository<IExpirationDateRepository>(typeof(ExpirationDateDataModule), "Brinevex.Pos.ExpirationDate.Lite.Data.ExpirationDateRepository", db.File));

                service.Save(new List<DocumentItemExpirationDate> { new DocumentItemExpirationDate { DocumentItem = item, ExpirationDate = new DateTime(2027, 3, 1) } });
                Assert.Equal(new DateTime(2027, 3, 1), service.GetExpirationDate(item.Id));

                // ExpirationDate left unset means no date, which clears the stored one rather than
                // keeping it.
                service.Save(new List<DocumentItemExpirationDate> { new DocumentItemExpirationDate { DocumentItem = item } });
                Assert.Null(service.GetExpirationDate(item.Id));
            }
        }
    }
}
