/*
 * Test helper that inserts one-line cash sales through DocumentService on a given database file,
 * after saving its own Cash payment type.
 */
using System;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Facade.Services.Impl;
using Brinevex.Storage.Local.Services;

namespace Brinevex.Tests.Storage
{
    /// <summary>
    /// Sells products by cash on the default sale document, as user 1.
    /// </summary>
    public class Sale
    {
        public Sale(string file)
        {
            // Put into the shared BrinevexContainer before any insert. The tests compare the
            // document numbers that InsertDocument assigns.
            BrinevexContainer.Register<IDocumentNumberService>(new DocumentNumberService());

            Service = new DocumentService(file);
            Cash = new PaymentType { Name = "Cash" };
            Service.SavePaymentType(Cash);
        }

        public DocumentService Service { get; }

        public PaymentType Cash { get; }

        /// <summary>
        /// Builds a document of the default type, in that type's warehouse, for user 1. It has one
        /// line at the product's price and one cash payment equal to its total, for example 2 × 1.5
        /// = 3. The customer is set as given and is null by default.
        /// </summary>
        public Document Insert(Product product, decimal quantity, Customer customer = null)
        {
            var type = Service.GetDefaultDocumentType();
            var document = new Document { DocumentType = type, Warehouse = type.Warehouse, User = new User { Id = 1L }, Customer = customer, Date = DateTime.Now, DateCreated = DateTime.Now };
            document.Items.Add(new DocumentItem { Product = product, Quantity = quantity, Price = product.Price });
            document.Total = product.Price * quantity;
            document.Payments.Add(new Payment(Cash, document.Total));

            Service.InsertDocument(document);

            return document;
        }
    }
}
