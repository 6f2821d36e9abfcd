/*
 * Edits a single Country. Name forwards reads and writes to the wrapped Country and carries a
 * Required rule, and Save hands the country to the customer facade. Save reports failure as a
 * false return plus an error notification instead of throwing.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System;
using System.Reflection;

namespace Brinevex.Pos.Management.Customers.ViewModels
{
    public class CountryViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Country _country;

        public CountryViewModel()
        {
        }

        [Required]
        public string Name
        {
            // The getter tolerates a missing Country, but the setter needs Country to be assigned
            // first.
            get { return Country?.Name; }
            set
            {
                Country.Name = value;
            }
        }


        public Country Country
        {
            get { return _country; }
            set
            {
                _country = value;
                // An empty property name tells WPF bindings that every property changed, so Name
                // and its validation are re-read for the new country.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Saves changes.
        /// </summary>
        public bool Save()
        {
            logger.Debug("Save country " + this.Country.Name);

            // Any exception from the facade is logged and shown, and false is returned so the
            // caller can tell the save did not happen.
            try
            {
                if (this.Country.Id != null)
                {
                    Singleton<CustomerFacade>.Instance.SaveCountry(this.Country);
                }
                else
                {
                    Singleton<CustomerFacade>.Instance.SaveCountry(this.Country);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                this.ShowNotification(ex.Message, NotificationMessageType.Error);

                return false;
            }
        }
    }
}
