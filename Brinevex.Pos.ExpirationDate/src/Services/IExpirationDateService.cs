using Brinevex.Pos.ExpirationDate.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.ExpirationDate.Services
{
    /// <summary>
    /// Expiration dates of document items, kept by the edition's data module.
    /// </summary>
    public interface IExpirationDateService
    {
        DateTime? GetExpirationDate(object documentItemId);

        void Save(List<DocumentItemExpirationDate> items);
    }
}
