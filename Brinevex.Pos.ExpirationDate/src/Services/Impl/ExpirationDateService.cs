/*
 * Passes every expiration-date read and save straight to the repository it was built with, adding
 * no checks, caching or conversion. Null ids, missing items and empty lists behave however that
 * repository handles them.
 */
using Brinevex.Pos.ExpirationDate.Models;
using Brinevex.Pos.ExpirationDate.Persistence;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.ExpirationDate.Services.Impl
{
    public class ExpirationDateService : IExpirationDateService
    {
        private readonly IExpirationDateRepository repository;

        public ExpirationDateService(IExpirationDateRepository repository)
        {
            this.repository = repository;
        }

        public DateTime? GetExpirationDate(object documentItemId)
        {
            return repository.GetExpirationDate(documentItemId);
        }

        /// <summary>
        /// The list goes to the repository as is; an item whose date is null is meant to clear its
        /// stored date.
        /// </summary>
        public void Save(List<DocumentItemExpirationDate> items)
        {
            repository.Save(items);
        }
    }
}
