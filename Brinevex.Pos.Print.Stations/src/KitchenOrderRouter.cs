/*
 * Routes the kitchen tickets for an order to printers by print station. The constructor loads
 * static caches: product-to-station and group-to-station maps, the stations, and printer-selection
 * configurations. It then subscribes to events whose handlers rebuild parts of these caches on
 * background threads. Execute filters the order items and prints them in the background. Each item
 * goes to the stations of its product, otherwise to those of its nearest mapped ancestor group,
 * otherwise to a catch-all bucket printed on the station default printer. Product and group
 * handlers copy, edit and swap their maps under a lock, so readers keep a consistent snapshot.
 */
#pragma warning disable CS0618
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Stations;
using Brinevex.Pos.Print.Stations.Models;
using System;
using System.Collections.Generic;
using System.Linq;

[MinVersion(PrintStationsModule.Version)]
public class KitchenOrderRouter : IKitchenOrderHandler
{
    public event EventHandler Completed;

    private bool _isEnabled;
    private static Dictionary<object, List<object>> _productConnections;
    private static Dictionary<object, List<object>> _productGroupConnections;
    private static Dictionary<object, PrintStation> _stations;
    private static List<PrintStationPrinterSelectionConfiguration> _selectionConfigurations;
    private static readonly object _connectionsLock = new object();
    private IPrintStationService _printStationServiceInstance;

    /// <summary>
    /// Resolves the service from the container on first access and reuses it afterwards.
    /// </summary>
    private IPrintStationService _printStationService => _printStationServiceInstance ?? (_printStationServiceInstance = BrinevexContainer.Resolve<IPrintStationService>());

    public KitchenOrderRouter()
    {
        Load();

        EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);
        EventAggregator.Instance.GetEvent<ProductChangedEvent>().Subscribe(OnProductChanged);
        EventAggregator.Instance.GetEvent<ProductGroupChangedEvent>().Subscribe(OnProductGroupChanged);

        EventAggregator.Instance.GetEvent<PrintStationChangedEvent>().Subscribe(OnPrintStationChanged);
        EventAggregator.Instance.GetEvent<PrintStationDeletedEvent>().Subscribe(OnPrintStationChanged);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        internal set => _isEnabled = value;
    }

    public void Execute(Order order)
    {
        // Picks new items that are not canceled, plus confirmed items that are now canceled; an
        // unconfirmed item that is already canceled is skipped.
        SystemHelper.RunInBackground(() => { PrintKitchenTickets(order.Where(x => (x.IsNew && x.IsCanceled == false) || (x.IsConfirmed && x.IsCanceled))); });

        // Raised once printing is scheduled, not after it finishes.
        Completed?.Invoke(this, EventArgs.Empty);
    }

    private void BindLicense()
    {
        LicenseChecker.BindProperty(this, LicenseChecker.fallbackPropertyName);
    }

    private void PrintKitchenTickets(IEnumerable<OrderItem> items)
    {
        if (items.Any() == false)
        {
            return;
        }

        // Sentinel for items with no station mapping. Its key is the object itself, while real
        // stations are keyed by their boxed Id, so it cannot collide with a station whose Id is
        // -1.
        PrintStation stationAny = new PrintStation() { Id = -1 };

        Dictionary<object, List<OrderItem>> itemsByStation = new Dictionary<object, List<OrderItem>>();

        foreach (var item in items)
        {
            var connectedStations = GetIdsForProduct(item);

            // An item mapped to two stations is added to both lists and so prints on each.
            foreach (var station in connectedStations.Any() ? connectedStations : new[] { stationAny })
            {
                // Reference comparison: only the sentinel itself takes the object key.
                object stationKey = station == stationAny ? stationAny : (object)station.Id;

                if (itemsByStation.ContainsKey(stationKey) == false)
                {
                    itemsByStation.Add(stationKey, new List<OrderItem>() { item });
                }
                else
                {
                    itemsByStation[stationKey].Add(item);
                }
            }
        }

        // print

        foreach (var app in _selectionConfigurations)
        {

            // The configuration's station must exist in _stations, or the indexer throws.
            var station = _stations[app.PrintStation.Id];
            // Lookup is by station id, so it still matches if _stations is reloaded mid-print.
            if (itemsByStation.ContainsKey(station.Id))
            {
                // The configuration's Key names the printer; a null result means that station's
                // items are skipped for this configuration.
                IPrinter printerForApp = PrinterFactory.Get(app.Key);

                if (printerForApp != null)
                {
                    // If no handler exists for the printer type, nothing is printed.
                    PrinterHandlerFactory.GetServicePrinterHandler(printerForApp.Settings.PrinterType)?.PrintKitchenTicket(itemsByStation[station.Id], printerForApp);
                }
            }
        }

        // Unmapped items print on the station default printer, if one is found.
        if (itemsByStation.ContainsKey(stationAny) && itemsByStation[stationAny].Any())
        {
            IPrinter printerForApp = PrinterFactory.Get(IPrinterExtension.StationDefaultPrinterId);

            if (printerForApp != null)
            {
                PrinterHandlerFactory.GetServicePrinterHandler(printerForApp.Settings.PrinterType)?.PrintKitchenTicket(itemsByStation[stationAny], printerForApp);
            }
        }
    }

    /// <summary>
    /// Lazy iterator, so its body runs when enumeration begins. A product-level mapping wins
    /// outright; otherwise the groups are climbed and only the first one with a mapping is used.
    /// Example: a product with no mapping in group B, whose parent A maps to station 3, yields
    /// station 3.
    /// </summary>
    private IEnumerable<PrintStation> GetIdsForProduct(OrderItem t)
    {
        // Captures the current maps so a swap by a change handler during enumeration cannot mix
        // old and new data.
        var productConnections = _productConnections;
        var productGroupConnections = _productGroupConnections;

        if (productConnections.ContainsKey(t.Product.Id))
        {
            using var enumerator = productConnections[t.Product.Id].GetEnumerator();

            while (enumerator.MoveNext())
            {
                yield return _stations[enumerator.Current];
            }

            yield break;
        }

        // try parent group
        ProductGroup productGroup = t.Product.Group;

        while (productGroup != null)
        {
            if (productGroupConnections.ContainsKey(productGroup.Id))
            {
                using var enumerator = productGroupConnections[productGroup.Id].GetEnumerator();

                while (enumerator.MoveNext())
                {
                    yield return _stations[enumerator.Current];
                }

                yield break;
            }

            // Climbs to the parent group through the facade; the loop ends at a group whose parent
            // is null.
            productGroup = ProductFacade.Instance.ProductGroups[productGroup.Id].Group;
        }
    }

    /// <summary>
    /// Rebuilds one group's entry: drop it, re-add it only if the service returns stations, then
    /// publish the new dictionary.
    /// </summary>
    private void OnProductGroupChanged(ProductGroupChangedPayload args)
    {
        SystemHelper.RunInBackground(() =>
        {
            lock (_connectionsLock)
            {
                // Works on a copy so readers holding the old dictionary never see a half-made
                // change.
                var connections = new Dictionary<object, List<object>>(_productGroupConnections);

                connections.Remove(args.ProductGroup.Id);

                var productPrintStations = _printStationService.GetProductGroupPrintStations(args.ProductGroup.Id).ToList();

                if (productPrintStations.Any())
                {
                    connections.Add(args.ProductGroup.Id, productPrintStations.Select(x => x.Id).ToList());
                }

                _productGroupConnections = connections;
            }
        });
    }

    private void OnProductChanged(ProductChangedPayload args)
    {
        SystemHelper.RunInBackground(() =>
        {
            lock (_connectionsLock)
            {
                var connections = new Dictionary<object, List<object>>(_productConnections);

                connections.Remove(args.Product.Id);

                // A deleted or disabled product loses its mapping without a service call, so its
                // items fall back to group mappings.
                if (args.EditMode == EditMode.Delete || args.Product.IsEnabled == false)
                {
                    _productConnections = connections;
                    return;
                }

                var productPrintStations = _printStationService.GetProductPrintStations(args.Product.Id).ToList();

                if (productPrintStations.Any())
                {
                    connections.Add(args.Product.Id, productPrintStations.Select(x => x.Id).ToList());
                }

                _productConnections = connections;
            }
        });
    }

    private void OnSettingsChanged(SettingsChangedPayload args)
    {
        // When a restart is required, no reload is done.
        if (args.IsRestartRequired)
        {
            return;
        }

        // ReloadAll refreshes stations and selection configurations but not the product or group
        // maps.
        SystemHelper.RunInBackground(ReloadAll);
    }

    private void OnPrintStationChanged(PrintStation station)
    {
        // Handles both changed and deleted stations by rebuilding only the station dictionary.
        SystemHelper.RunInBackground(ReloadStationSettings);
    }

    /// <summary>
    /// Runs synchronously from the constructor, so the caches are filled before any event handler
    /// can replace them.
    /// </summary>
    private void Load()
    {
        var configs = _printStationService.GetProductsPrintStations();

        _productConnections = configs;
        _productGroupConnections = _printStationService.GetProductGroupsPrintStations();

        ReloadStationSettings();

        ReloadSettings();
    }

    private void ReloadSettings()
    {
        _selectionConfigurations = _printStationService.GetPrintStationPrinterSelectionConfigurations().ToList();
    }

    private void ReloadStationSettings()
    {
        // ToDictionary throws if two stations share an Id. The new dictionary replaces the old one
        // in a single assignment.
        _stations = _printStationService.GetPrintStations().ToDictionary(x => x.Id, x => x);
    }

    public void Initialize()
    {
        // Binds the license to this instance through the checker's fallback property.
        BindLicense();
    }

    public void Dispose()
    {
        // These collections are static, so clearing them empties the caches for every instance of
        // the class.
        _productConnections?.Clear();
        _productGroupConnections?.Clear();
        _stations?.Clear();
        _selectionConfigurations?.Clear();

        EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Unsubscribe(OnSettingsChanged);
        EventAggregator.Instance.GetEvent<ProductChangedEvent>().Unsubscribe(OnProductChanged);
        EventAggregator.Instance.GetEvent<ProductGroupChangedEvent>().Unsubscribe(OnProductGroupChanged);

        EventAggregator.Instance.GetEvent<PrintStationChangedEvent>().Unsubscribe(OnPrintStationChanged);
        EventAggregator.Instance.GetEvent<PrintStationDeletedEvent>().Unsubscribe(OnPrintStationChanged);
    }

    private void ReloadAll()
    {
        ReloadStationSettings();
        ReloadSettings();
    }
}
