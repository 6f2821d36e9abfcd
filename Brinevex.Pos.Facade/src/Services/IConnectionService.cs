namespace Brinevex.Pos.Facade.Services
{
    public interface IConnectionService
    {
        /// <summary>
        /// Opens the database once to check that it is there and usable.
        /// </summary>
        bool Connect();
    }
}
