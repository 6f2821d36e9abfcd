/*
 * Backs a form that edits one print station: Name reads and writes through to the wrapped
 * PrintStation, and Save stores it and announces the change to the rest of the application.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.ViewModels;
using System;

namespace Brinevex.Pos.Print.Stations.Management.ViewModels
{
    public class PrintStationViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PrintStationViewModel>();
        private PrintStation _printStation;

        public PrintStation PrintStation
        {
            get { return _printStation; }
            set
            {
                _printStation = value;

                // An empty property name tells bindings that every property may have changed, so
                // Name is read again for the new station.
                OnPropertyChanged(string.Empty);
            }
        }

        [Required]
        public string Name
        {
            get { return PrintStation?.Name; }
            set
            {
                // PrintStation must be set before Name is assigned; the getter tolerates a null
                // station but the setter does not.
                PrintStation.Name = value;

                OnPropertyChanged("Name");
            }
        }

        public bool Save()
        {
            logger.Debug("Saving print station " + PrintStation.Name);
            try
            {
                // A null Id marks a station that has not been stored yet, so it goes to Insert; a
                // station with an Id goes to Update.
                if (PrintStation.Id == null)
                {
                    BrinevexContainer.Resolve<IPrintStationService>().Insert(PrintStation);
                }
                else
                {
                    BrinevexContainer.Resolve<IPrintStationService>().Update(PrintStation);
                }

                // Published only after Insert or Update returned without throwing; on any
                // exception control jumps to the catch, which logs, notifies and returns false.
                EventAggregator.Instance.GetEvent<PrintStationChangedEvent>().Publish(PrintStation);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }

            return false;
        }
    }
}
