using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Rounds prices and quantities through the IDecimalHandler plugin; without one, values are
    /// kept as they are.
    /// </summary>
    public static class DecimalExtensions
    {
        private static IDecimalHandler handler;

        private static IDecimalHandler Handler => handler ?? (handler = BrinevexContainer.Resolve<ItemsLocator>()?.Get<IDecimalHandler>());

        public static decimal ToValidPrice(this decimal value)
        {
            return Handler?.GetPrice(value) ?? value;
        }

        public static decimal ToValidQuantity(this decimal value)
        {
            return Handler?.GetQuantity(value) ?? value;
        }

        /// <summary>
        /// Drops trailing zeros, e.g. 12.500 gives 12.5.
        /// </summary>
        public static decimal Trim(this decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// Rounds to the precision that amounts are shown with.
        /// </summary>
        public static decimal Round(this decimal value)
        {
            return Handler?.Round(value) ?? value.ToValidPrice();
        }
    }
}
