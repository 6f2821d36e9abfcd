using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Print.Stations.Management.ViewModels
{
    /// <summary>
    /// The print stations assigned to what a product or group editor shows: Items holds them, and
    /// the derived Save stores Items for it.
    /// </summary>
    public abstract class AssignablePrintStationsViewModelBase : ViewModelBase
    {
        private ObservableCollection<PrintStation> _items = new ObservableCollection<PrintStation>();

        protected IPrintStationService Service => BrinevexContainer.Resolve<IPrintStationService>();

        public ObservableCollection<PrintStation> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Every print station, for choosing which are assigned.
        /// </summary>
        public IEnumerable<PrintStation> PrintStations => Service.GetPrintStations();

        /// <summary>
        /// Whether the station is in Items, for its check box in the tab.
        /// </summary>
        public bool IsAssigned(PrintStation station) => Items.Any(x => Equals(x.Id, station.Id));

        /// <summary>
        /// Puts the station in Items or takes it out, as its check box in the tab is ticked or cleared.
        /// </summary>
        public void Assign(PrintStation station, bool isAssigned)
        {
            foreach (var item in Items.Where(x => Equals(x.Id, station.Id)).ToList())
            {
                Items.Remove(item);
            }

            if (isAssigned)
            {
                Items.Add(station);
            }
        }

        protected void LoadPrintStations()
        {
            Items = new ObservableCollection<PrintStation>(GetAssignedStations());
        }

        internal abstract IEnumerable<PrintStation> GetAssignedStations();

        /// <summary>
        /// Any set of stations, none included, can be saved.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;

            return true;
        }
    }
}
