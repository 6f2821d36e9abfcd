/*
 * Lists the print stations on a management screen and deletes the selected one. Items loads lazily
 * from IPrintStationService on first read, and Refresh clears it so the next read reloads.
 * AddPrintStation and UpdatePrintStation fold in a station saved elsewhere, select it and show a
 * success notification. The Delete command asks for confirmation, deletes through the service,
 * publishes PrintStationDeletedEvent and removes the item; HasPrintStations is raised after
 * changes to the list.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Print.Stations.Management.ViewModels
{
    using System.Collections.Generic;
    using Brinevex.Pos.ViewModels;
    using Presentation;
    using Brinevex.Common.Logging;
    using Brinevex.Common.Text;
    using Brinevex.Pos.Core;
    using Brinevex.Pos.Print.Stations.Models;
    using Brinevex.Pos.Print.Stations.Management;
    using Brinevex.Modularity.Infrastructure.Events;
    using Brinevex.Modularity.Infrastructure;
    using System.Collections.ObjectModel;
    using Brinevex.Pos.Common;
    using System;
    using System.Windows;
    using System.Linq;

    public class PrintStationsViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PrintStationsViewModel>();

        private ObservableCollection<PrintStation> _items;

        private PrintStation _printStation;

        public RelayCommand Delete { get; set; }

        public PrintStationsViewModel()
        {
            // Commands are created only at run time; in the designer Delete stays null.
            if (!IsInDesignMode)
            {
                BindCommands();
            }
        }

        private void BindCommands()
        {
            // Delete can run only while a station is selected.
            Delete = new RelayCommand(x => OnDelete(), x => SelectedItem != null);
        }

        private void OnDelete()
        {
            // The translated confirmation text is a format string that receives the station name
            // as its first argument.
            var result = ShowDialog(string.Format(TranslationService.GetTranslation("Print.Stations.Delete.Confirmation"), SelectedItem.Name),
                TranslationService.GetTranslation("Print.Stations.Delete.Title"), MessageBoxButton.YesNo, DialogType.Warning);

            if (result == true)
            {
                try
                {
                    // The service delete comes first; if it throws, no event is published and the
                    // item stays in the list, but HasPrintStations is still raised.
                    Service.Delete(SelectedItem.Id);

                    EventAggregator.Instance.GetEvent<PrintStationDeletedEvent>().Publish(SelectedItem);

                    Items.Remove(SelectedItem);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }

                OnPropertyChanged("HasPrintStations");
            }
        }

        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private static IPrintStationService Service
        {
            get { return BrinevexContainer.Resolve<IPrintStationService>(); }
        }

        public ObservableCollection<PrintStation> Items
        {
            get
            {
                // Loaded once, then reused until Refresh or the private setter replaces it.
                if (_items == null)
                {
                    _items = new ObservableCollection<PrintStation>(Service.GetPrintStations());
                }

                return _items;
            }
            private set
            {
                _items = value;
                OnPropertyChanged("Items");
                OnPropertyChanged("HasPrintStations");
            }
        }

        public PrintStation SelectedItem
        {
            get { return _printStation; }
            set
            {
                _printStation = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public void Refresh()
        {
            // Setting null raises Items and HasPrintStations, so bound views read Items again,
            // which loads a fresh list from the service.
            Items = null;
        }

        public void AddPrintStation(PrintStation station)
        {
            Items.Add(station);

            ShowNotification(TranslationService.GetTranslation("Print.Stations.Saved.Created"), NotificationMessageType.Success);

            SelectedItem = station;

            OnPropertyChanged("HasPrintStations");
        }

        public void UpdatePrintStation(PrintStation station)
        {
            // Replaces the item with the same Id at its current position; First throws if no
            // loaded item has that Id.
            var index = Items.IndexOf(Items.First(x => x.Id.Equals(station.Id)));

            Items[index] = station;

            ShowNotification(TranslationService.GetTranslation("Print.Stations.Saved.Updated"), NotificationMessageType.Success);

            SelectedItem = station;

            OnPropertyChanged("HasPrintStations");
        }

        public bool HasPrintStations
        {
            get
            {
                // The getter never leaves Items null, so this is true exactly when at least one
                // station is loaded.
                return Items?.Any() == true;
            }
        }
    }
}
