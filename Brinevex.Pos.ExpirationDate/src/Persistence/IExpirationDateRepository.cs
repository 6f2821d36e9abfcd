/*
 * Storage behind the expiration-date service: reads one document item's date by id and saves a
 * batch.
 */
using Brinevex.Pos.ExpirationDate.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.ExpirationDate.Persistence
{
    public interface IExpirationDateRepository
    {
        DateTime? GetExpirationDate(object documentItemId);

        void Save(List<DocumentItemExpirationDate> items);
    }
}
