/*
 * Shows the one company record from the company service for editing, and passes Name,
 * SelectedCountry and Logo through to it with change notifications. The company is fetched on the
 * first read of Company. The country list is fetched once from the customer facade and cached.
 * RefreshCountries drops that cache and picks the company's country again by Id. Save validates
 * the company first, then hands it to the service, and reports failures by dialog or notification.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Management.ViewModels
{
    public class CompanyViewModel : ValidatedViewModel
    {
        private List<Country> _countries;
        private Company _company;

        public RelayCommand SelectLogo { get; set; }
        public RelayCommand ClearLogo { get; set; }

        public CompanyViewModel()
        {
            if (!IsInDesignMode)
            {
                // The commands are only created at run time, so in the designer they stay null.
                this.SelectLogo = new RelayCommand(x => OnSelectLogo());
                this.ClearLogo = new RelayCommand(x => this.Logo = null);
            }
        }

        /// <summary>
        /// The service is resolved from the container on every access, not held in a field.
        /// </summary>
        private static ICompanyService Service => BrinevexContainer.Resolve<ICompanyService>();

        private void OnSelectLogo()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Image files(*.jpg, *.png, *.bmp, *.gif)|*.jpg;*.png;*.bmp;*.gif";

            if (dialog.ShowDialog() == true)
            {
                // Reads the whole file into memory, and the Logo setter stores those bytes on the
                // company.
                this.Logo = File.ReadAllBytes(dialog.FileName);
            }
        }

        public List<Country> Countries
        {
            get
            {
                if (this._countries == null)
                {
                    // Loaded on first access and cached until RefreshCountries drops it.
                    this._countries = new List<Country>(Singleton<CustomerFacade>.Instance.GetCountries());
                }

                return this._countries;
            }
        }

        /// <summary>
        /// Reads the countries again, with those changed since (the countries tab), keeping the
        /// company's country selected.
        /// </summary>
        internal void RefreshCountries()
        {
            // Takes the Id before dropping the list, because the old Country object may not be in
            // the reloaded list.
            var countryId = this.Company.Country?.Id;

            this._countries = null;
            // Raising this before reading Countries lets bindings query again, and the getter then
            // reloads the list.
            this.OnPropertyChanged(nameof(this.Countries));

            // If no reloaded country has that Id, the selection becomes null.
            this.SelectedCountry = this.Countries.FirstOrDefault(x => x.Id.Equals(countryId));
        }

        [Required]
        public Country SelectedCountry
        {
            // Reading Company fetches the company the first time.
            get { return this.Company.Country; }
            set
            {
                this.Company.Country = value;
                this.OnPropertyChanged(nameof(this.SelectedCountry));
            }
        }

        [Required]
        public string Name
        {
            get { return this.Company.Name; }
            set
            {
                this.Company.Name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }


        public Company Company
        {
            get
            {
                if (this._company == null)
                {
                    // _company is assigned before SelectedCountry is set, because that setter
                    // reads Company again and would otherwise start a second fetch.
                    this._company = Service.GetCompany();

                    // Set selected country
                    if (this._company.Country != null)
                    {
                        // Replaces the fetched country with the matching entry from Countries, so
                        // a control bound to that list can show it as selected.
                        this.SelectedCountry = this.Countries.FirstOrDefault(x => x.Id.Equals(this._company.Country.Id));
                    }
                }
                return this._company;
            }
        }

        public byte[] Logo
        {
            get => this.Company?.Logo;
            set
            {
                this.Company.Logo = value;
                this.OnPropertyChanged(nameof(this.Logo));
            }
        }

        internal void Save(bool showNotifications = true)
        {
            // Validates the company itself, so the Required attributes on these properties are not
            // what is checked here.
            var validationResult = ModelValidator.Validate<Company>(this.Company);

            if (!validationResult.IsValid)
            {
                var message = validationResult.Message + "\n\n" + TranslationService.GetTranslation("Validations.InvalidValue.TryAgain");
                ShowDialog(message, validationResult.Error, System.Windows.MessageBoxButton.OK, DialogType.Error);

                // Returns without saving, so the service is only called with a company that passed
                // validation.
                return;
            }

            try
            {
                Service.Save(this.Company);
                // The flag only hides the success notice; errors are still shown.
                if (showNotifications)
                {
                    ShowNotification(TranslationService.GetTranslation("Management.Company.Saved"), NotificationMessageType.Success);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and shown but not rethrown, so a caller cannot tell that the
                // save failed.
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
