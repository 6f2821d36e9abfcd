/*
 * Internal class with only an empty public constructor and no data access.
 */
namespace Brinevex.Storage.Local.Data
{
    class CreditPaymentsRepository
    {
        #region Ctor

        public CreditPaymentsRepository()
        {

        }

        #endregion
    }
}
