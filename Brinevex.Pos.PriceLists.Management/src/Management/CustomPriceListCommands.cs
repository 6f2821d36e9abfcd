/*
 * Defines the routed commands that the price list management views bind to: copy a list, edit
 * prices, show a product's prices, copy markup, reset one price and reset all prices. Each command
 * is created once in a static readonly field and exposed through a getter, so every binding and
 * invocation shares the same instance. Routed commands are matched by instance, so handlers only
 * fire for this exact object.
 */
using System.Windows.Input;

namespace Brinevex.Pos.PriceLists.Management
{
    public static class CustomPriceListCommands
    {
        /// <summary>
        /// The owner type passed to each command is this class, so the commands are registered
        /// under it alongside their names.
        /// </summary>
        private static readonly RoutedCommand _copyPriceList = new RoutedCommand("CopyPriceList", typeof(CustomPriceListCommands));
        private static readonly RoutedCommand _editPrices = new RoutedCommand("EditPrices", typeof(CustomPriceListCommands));
        /// <summary>
        /// This command is registered under the name "ProductPrices", which matches the public
        /// property rather than the field name.
        /// </summary>
        private static readonly RoutedCommand _editProductPrices = new RoutedCommand("ProductPrices", typeof(CustomPriceListCommands));
        private static readonly RoutedCommand _copyMarkup = new RoutedCommand("CopyMarkup", typeof(CustomPriceListCommands));
        private static readonly RoutedCommand _resetPrice = new RoutedCommand("ResetPrice", typeof(CustomPriceListCommands));

        private static readonly RoutedCommand _resetAllPrices = new RoutedCommand("ResetAllPrices", typeof(CustomPriceListCommands));

        /// <summary>
        /// Copy price list command.
        /// </summary>
        public static RoutedCommand CopyPriceList { get { return _copyPriceList; } }

        /// <summary>
        /// Edit prices command.
        /// </summary>
        public static RoutedCommand EditPrices { get { return _editPrices; } }

        /// <summary>
        /// Product prices command.
        /// </summary>
        public static RoutedCommand ProductPrices { get { return _editProductPrices; } }

        /// <summary>
        /// Copy markup;
        /// </summary>
        public static RoutedCommand CopyMarkup { get { return _copyMarkup; } }

        /// <summary>
        /// Reset price.
        /// </summary>
        public static RoutedCommand ResetPrice { get { return _resetPrice; } }

        /// <summary>
        /// Reset all prices.
        /// </summary>
        public static RoutedCommand ResetAllPrices { get { return _resetAllPrices; } }
    }
}
