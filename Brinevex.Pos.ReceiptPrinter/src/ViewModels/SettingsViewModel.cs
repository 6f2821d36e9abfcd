/*
 * Backs the receipt printer settings page by editing a cloned Config, the sales document counter
 * and the address pattern, and writing them back only in Save. Outside design mode, the
 * constructor reads the current counter, the company and the stored pattern. Save writes the
 * counter and pattern only when they changed, saves the clone, then reloads the shared
 * configuration.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Facade;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System.Threading;
using System.Windows;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Fields
        private Config _configInstance;
        private bool _isCounterEnabled;

        private bool isAddressPatternChanged;

        private string _addressPattern;

        /// <summary>
        /// Counter value read at construction. Save compares Counter against it to decide whether
        /// to store the counter.
        /// </summary>
        int currentCounter;

        private const string DEFAULT_ADDRESS_PATTERN = "%STREET_NAME% %BUILDING_NUMBER%\r\n%POSTAL_CODE% %CITY%";

        private Company company;

        #endregion

        #region Commands

        public RelayCommand EnableCounter { get; set; }

        #endregion

        #region Constructor
        public SettingsViewModel()
        {
            if (!IsInDesignMode)
            {

                this.Counter = currentCounter = DocumentFacade.Instance.GetCurrentSalesDocumentNumber();

                this.EnableCounter = new RelayCommand((x) =>
                {
                    this.IsCounterEnabled = !this.IsCounterEnabled;
                });


                this.company = BrinevexContainer.Resolve<ICompanyService>().GetCompany();

                // Falls back to the default pattern when no "Address.Pattern" template is stored.
                this._addressPattern = BrinevexContainer.Resolve<ITemplateService>().GetTemplate("Address.Pattern")
                  ?? DEFAULT_ADDRESS_PATTERN;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Clones the shared configuration on first read. Save saves this clone and then reloads
        /// the shared instance.
        /// </summary>
        public new Config ConfigInstance
        {
            get
            {
                if (_configInstance == null)
                {
                    _configInstance = Configuration<Config>.Instance.Clone() as Config;
                }

                return _configInstance;
            }
        }

        public int Counter { get; set; }

        public bool IsCounterEnabled
        {
            get
            {
                return _isCounterEnabled;
            }
            set
            {
                _isCounterEnabled = value;

                OnPropertyChanged("IsCounterEnabled");
            }
        }

        #endregion

        /// <summary>
        /// Clears the thread culture's cached data when its currency symbol differs from the
        /// CurrencySymbol property, so the culture data is read again.
        /// </summary>
        private void CheckCurrenctSymbolChanged()
        {
            if (Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol != this.CurrencySymbol)
            {
                Thread.CurrentThread.CurrentCulture.ClearCachedData();
            }
        }

        public string AddressPattern
        {
            get => _addressPattern;
            set
            {
                // A null value always counts as a change, so setting null marks the pattern for
                // saving even when it was already null.
                if (value == null || _addressPattern != value)
                {
                    _addressPattern = value;
                    isAddressPatternChanged = true;

                    OnPropertyChanged("AddressPattern");
                    OnPropertyChanged("AddressPatternExample");
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the current pattern. The hard cast throws if the company
        /// is not a LegalEntity.
        /// </summary>
        public string AddressPatternExample => ((LegalEntity)company).GetAddressFromPattern(_addressPattern);

        #region Methods
        public void Save()
        {
            if (currentCounter != Counter)
            {
                DocumentFacade.Instance.SaveDefaultDocumentCounter(Counter);
            }

            if (isAddressPatternChanged)
            {
                BrinevexContainer.Resolve<ITemplateService>().SaveTemplate("Address.Pattern", _addressPattern);
            }

            // The clone is saved before Reload, so the reloaded shared instance picks up the saved
            // values.
            ConfigInstance.Save();

            Configuration<Config>.Instance.Reload();

            this.CheckCurrenctSymbolChanged();
        }
        #endregion
    }
}
