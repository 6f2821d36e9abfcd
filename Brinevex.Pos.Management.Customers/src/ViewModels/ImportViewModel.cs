/*
 * Imports customers from a comma-delimited file in two passes. Assigning FileName reads only the
 * first record as headers and maps each field whose column name equals a header exactly; the user
 * can then change or clear mappings through Columns. Preview and Import both call
 * PrepareCustomers, which reopens the file, skips the header record, builds one Customer per row
 * from the selected fields, fills in the country and flag defaults, and rejects duplicate names.
 * Import then sends the prepared collection to the customer service on a BackgroundWorker while
 * IsBusy is set. GetIndexOf and IsColumnSelected read columnsDictionary, which only
 * PrepareCustomers builds, so they work only inside or after that method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Customers.Properties;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.ViewModels.Import;
using Microsoft.VisualBasic.FileIO;

namespace Brinevex.Pos.Management.Customers.ViewModels
{
    public class ImportViewModel : ViewModelBase
    {
        /// <summary>
        /// Each key below is the ColumnName of one entry in Columns and a key into
        /// columnsDictionary. TryParseFile maps a field automatically only when a file header
        /// matches this text exactly, including case.
        /// </summary>
        const string NAME = "Name";

        const string CODE = "Code";

        const string TAX_NUMBER = "TaxNumber";

        const string STREET_NAME = "StreetName";

        const string BUILDING_NUMBER = "BuildingNumber";

        const string ADDITIONAL_STREET_NAME = "AdditionalStreetName";

        const string PLOT_IDENTIFICATION = "PlotIdentification";

        const string ZIP = "PostalCode";

        const string CITY = "City";

        const string CITY_SUBDIVISION = "CitySubdivisionName";

        const string COUNTRY_SUBENTITY = "CountrySubentity";

        const string COUNTRY = "Country";

        const string EMAIL = "Email";

        const string PHONE = "Phone";

        const string IS_ENABLED = "IsEnabled";

        const string IS_CUSTOMER = "IsCustomer";

        const string TAX_EXEMPT = "IsTaxExempt";

        /// <summary>
        /// ParseBoolean compares these against the upper-cased cell, so "yes", "Yes" and "y" all
        /// read as true.
        /// </summary>
        protected static List<string> TrueStrings { get; set; } = new List<string> { "TRUE", "YES", "Y" };

        /// <summary>
        /// These are checked only after the true words, and also against the upper-cased cell, so
        /// "no" and "n" read as false.
        /// </summary>
        protected static List<string> FalseStrings { get; set; } = new List<string> { "FALSE", "NO", "N" };

        readonly ILogger logger = LoggerFactory.GetLogger<ImportViewModel>();

        bool _isValidated;

        string _errorMessage;

        List<string> _headers;

        List<CSVHeader> _columns;

        string _fileName;

        /// <summary>
        /// Rebuilt from Columns on every PrepareCustomers call, so mapping changes made after the
        /// file was chosen take effect. It stays null until the first call.
        /// </summary>
        Dictionary<string, CSVHeader> columnsDictionary;

        ObservableCollection<Customer> _customers;

        bool _isImportCompleted;

        bool _isPreviewVisible;

        IEnumerable<Country> _countries;

        /// <summary>
        /// The list is fetched from ICustomerService on first use and cached for the life of this
        /// view model. If the service returns null, the fetch runs again on the next access.
        /// </summary>
        IEnumerable<Country> Countries => _countries ?? (_countries = BrinevexContainer.Resolve<ICustomerService>().GetCountries());

        public RelayCommand Import { get; set; }

        public RelayCommand Preview { get; set; }

        public RelayCommand ResetField { get; set; }

        /// <summary>
        /// In design mode Columns and the commands stay null.
        /// </summary>
        public ImportViewModel()
        {
            if (!IsInDesignMode)
            {
                // Name is the only field built as a ValidatedCSVHeader. PrepareCustomers refuses
                // to run while any column reports IsValid false, and it reads Name without
                // checking IsColumnSelected.
                Columns = new List<CSVHeader>
                {
                    new ValidatedCSVHeader(NAME, TranslationService.GetTranslation("Management.Customers.Import.Fields.Name")),
                    new CSVHeader(CODE, TranslationService.GetTranslation("Management.Customers.Import.Fields.Code")),
                    new CSVHeader(TAX_NUMBER, TranslationService.GetTranslation("Management.Customers.Import.Fields.TaxNumber")),
                    new CSVHeader(STREET_NAME, TranslationService.GetTranslation("Management.Customers.Import.Fields.StreetName")),
                    new CSVHeader(BUILDING_NUMBER, TranslationService.GetTranslation("Management.Customers.Import.Fields.BuildingNumber")),
                    new CSVHeader(ADDITIONAL_STREET_NAME, TranslationService.GetTranslation("Management.Customers.Import.Fields.AdditionalStreetName")),
                    new CSVHeader(PLOT_IDENTIFICATION, TranslationService.GetTranslation("Management.Customers.Import.Fields.PlotIdentification")),
                    new CSVHeader(ZIP, TranslationService.GetTranslation("Management.Customers.Import.Fields.PostalCode")),
                    new CSVHeader(CITY, TranslationService.GetTranslation("Management.Customers.Import.Fields.City")),
                    new CSVHeader(CITY_SUBDIVISION, TranslationService.GetTranslation("Management.Customers.Import.Fields.CitySubdivisionName")),
                    new CSVHeader(COUNTRY_SUBENTITY, TranslationService.GetTranslation("Management.Customers.Import.Fields.CountrySubentity")),
                    new CSVHeader(COUNTRY, TranslationService.GetTranslation("Management.Customers.Import.Fields.Country")),
                    new CSVHeader(EMAIL, TranslationService.GetTranslation("Management.Customers.Import.Fields.Email")),
                    new CSVHeader(PHONE, TranslationService.GetTranslation("Management.Customers.Import.Fields.Phone")),
                    new CSVHeader(IS_ENABLED, TranslationService.GetTranslation("Management.Customers.Import.Fields.IsEnabled")),
                    new CSVHeader(IS_CUSTOMER, TranslationService.GetTranslation("Management.Customers.Import.Fields.IsCustomer")),
                    new CSVHeader(TAX_EXEMPT, TranslationService.GetTranslation("Management.Customers.Import.Fields.IsTaxExempt"))
                };

                // IsFileSelected only tests that FileName is non-empty, so both commands become
                // available as soon as a name is assigned, even if parsing its headers failed.
                Import = new RelayCommand(x => OnImport(), x => IsFileSelected && !IsBusy);
                Preview = new RelayCommand(x => OnPreview(), x => IsFileSelected && !IsBusy);
                ResetField = new RelayCommand(x => OnResetField(x as CSVHeader));
            }
        }

        /// <summary>
        /// Clearing the match leaves the field pointing at no file header. After that, GetIndexOf
        /// looks up null in Headers.
        /// </summary>
        private void OnResetField(CSVHeader field)
        {
            field.MatchingColumnName = null;
        }

        /// <summary>
        /// Clearing IsValidated first hides any earlier preview. IsPreviewVisible is true only when
        /// IsValidated and the stored flag are both true, and PrepareCustomers sets IsValidated
        /// back to true only on success.
        /// </summary>
        private void OnPreview()
        {
            if (!CheckFileAndNotifyIfMissing())
            {
                return;
            }

            ErrorMessage = null;
            IsValidated = false;
            IsPreviewVisible = PrepareCustomers();
        }

        /// <summary>
        /// Parsing runs on the calling thread. Only the service call is moved to the background
        /// worker.
        /// </summary>
        private void OnImport()
        {
            if (!CheckFileAndNotifyIfMissing())
            {
                return;
            }

            IsBusy = true;
            // IsFileSelectedAndNotBusy is computed from IsBusy, so its change notice is raised by
            // hand after every IsBusy change in this method.
            OnPropertyChanged("IsFileSelectedAndNotBusy");

            if (PrepareCustomers())
            {
                // A file with a header and no data rows parses successfully but gives an empty
                // collection. That case is reported here, and the busy flag is cleared before
                // returning.
                if (!Customers.Any())
                {
                    IsBusy = false;
                    OnPropertyChanged("IsFileSelectedAndNotBusy");
                    ShowNotification(TranslationService.GetTranslation("Management.Customers.Import.Error.FileNotSelected"), Pos.Core.NotificationMessageType.Confirmation);
                    return;
                }

                // Reset before the worker starts, so bindings see false for the whole run until
                // the service call returns.
                IsImportCompleted = false;

                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        // The exception is caught here and handed over through e.Result, so the
                        // completed handler checks Result rather than e.Error.
                        try
                        {
                            BrinevexContainer.Resolve<ICustomerService>().Import(Customers);
                            // This runs on the worker thread, so its PropertyChanged notice is
                            // raised from that thread.
                            IsImportCompleted = true;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            IsImportCompleted = false;

                            e.Result = ex;
                        }
                    };
                    // RunWorkerCompleted runs on the synchronization context that started the
                    // worker, typically the UI thread. Busy is cleared there whether the import
                    // succeeded or failed.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        IsBusy = false;

                        if (e.Result != null && e.Result is Exception)
                        {
                            ShowNotification(((Exception)e.Result).Message, Pos.Core.NotificationMessageType.Error);
                        }

                        OnPropertyChanged("IsFileSelectedAndNotBusy");
                    };
                    worker.RunWorkerAsync();
                }
            }
            else
            {
                // Failures in PrepareCustomers already set ErrorMessage and show a notification,
                // so only the busy flag needs clearing along with its combined notice.
                IsBusy = false;
                OnPropertyChanged("IsFileSelectedAndNotBusy");
            }
        }

        /// <summary>
        /// Returns true and sets IsValidated only when every data row converts. Any exception stops
        /// the loop and returns false, and Customers keeps whatever rows were added before the
        /// failure. Example: with Headers ["Id","Full Name","Mail"] and Name mapped to "Full Name",
        /// each row's Name comes from index 1.
        /// </summary>
        bool PrepareCustomers()
        {
            if (Columns.Any(x => !x.IsValid))
            {
                ErrorMessage = TranslationService.GetTranslation("Management.Customers.Import.Error.RequiredFields"); ;

                ShowNotification(ErrorMessage, Pos.Core.NotificationMessageType.Error);

                return false;
            }

            try
            {
                // Read all vaues in
                Customers = new ObservableCollection<Customer>();
                // The keys are the distinct field constants, so ToDictionary does not meet
                // duplicate keys here.
                columnsDictionary = Columns.ToDictionary(x => x.ColumnName, x => x);

                bool isHeaderRead = false;

                // Uses the default ordinal string comparer, so "Acme" and "acme" count as
                // different names.
                var names = new HashSet<string>();

                // The file is read again from the start. The first record is the header row that
                // was already read by TryParseFile, and the loop skips it.
                using (TextFieldParser parser = new TextFieldParser(FileName))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(",");
                    parser.TrimWhiteSpace = true;

                    while (!parser.EndOfData)
                    {
                        // If a mapped header is missing from Headers, GetIndexOf returns -1. An
                        // index of -1, or one beyond a short row, throws here, and the catch below
                        // reports the file as invalid content.
                        var rows = parser.ReadFields();

                        if (!isHeaderRead)
                        {
                            isHeaderRead = true;
                            continue;
                        }

                        var item = new Customer();

                        item.Name = rows[GetIndexOf(NAME)];

                        if (IsColumnSelected(CODE))
                        {
                            item.Code = rows[GetIndexOf(CODE)];
                        }

                        if (IsColumnSelected(STREET_NAME))
                        {
                            item.StreetName = rows[GetIndexOf(STREET_NAME)];
                        }

                        if (IsColumnSelected(BUILDING_NUMBER))
                        {
                            item.BuildingNumber = rows[GetIndexOf(BUILDING_NUMBER)];
                        }

                        if (IsColumnSelected(ADDITIONAL_STREET_NAME))
                        {
                            item.AdditionalStreetName = rows[GetIndexOf(ADDITIONAL_STREET_NAME)];
                        }

                        if (IsColumnSelected(PLOT_IDENTIFICATION))
                        {
                            item.PlotIdentification = rows[GetIndexOf(PLOT_IDENTIFICATION)];
                        }

                        if (IsColumnSelected(CITY))
                        {
                            item.City = rows[GetIndexOf(CITY)];
                        }

                        if (IsColumnSelected(CITY_SUBDIVISION))
                        {
                            item.CitySubdivisionName = rows[GetIndexOf(CITY_SUBDIVISION)];
                        }

                        if (IsColumnSelected(COUNTRY_SUBENTITY))
                        {
                            item.CountrySubentity = rows[GetIndexOf(COUNTRY_SUBENTITY)];
                        }

                        if (IsColumnSelected(ZIP))
                        {
                            item.PostalCode = rows[GetIndexOf(ZIP)];
                        }

                        if (IsColumnSelected(PHONE))
                        {
                            item.PhoneNumber = rows[GetIndexOf(PHONE)];
                        }

                        if (IsColumnSelected(EMAIL))
                        {
                            item.Email = rows[GetIndexOf(EMAIL)];
                        }

                        if (IsColumnSelected(TAX_NUMBER))
                        {
                            item.TaxNumber = rows[GetIndexOf(TAX_NUMBER)];
                        }

                        if (IsColumnSelected(COUNTRY))
                        {
                            // The field is trimmed again, and the null-conditional lets a null
                            // field pass into the emptiness check.
                            string country = rows[GetIndexOf(COUNTRY)]?.Trim();

                            if (!string.IsNullOrEmpty(country))
                            {
                                // Matches the cell exactly against either the country name or the
                                // code, case-sensitively. When nothing matches, the country stays
                                // null and the fallbacks below apply.
                                item.Country = Countries
                                    .FirstOrDefault(x => x.Name == country || x.Code == country);
                            }
                        }

                        // Set to store country (but only if it was not set by import)
                        if (item.Country == null)
                        {
                            // The company is queried again for each row that still has no country.
                            item.Country = BrinevexContainer.Resolve<ICompanyService>().GetCompany()?.Country;
                        }

                        // If store country is not set, select first from the list
                        if (item.Country == null)
                        {
                            // This fallback is used only when neither the file nor the company
                            // supplied a country. It stays null only if the country list itself is
                            // empty.
                            item.Country = Countries.FirstOrDefault();
                        }

                        // IsEnabled and IsCustomer default to true when their columns are not
                        // selected. IsTaxExempt has no such branch and keeps the Customer default.
                        if (IsColumnSelected(IS_ENABLED))
                        {
                            item.IsEnabled = ParseBoolean(rows[GetIndexOf(IS_ENABLED)]);
                        }
                        else
                        {
                            item.IsEnabled = true;
                        }

                        if (IsColumnSelected(IS_CUSTOMER))
                        {
                            item.IsCustomer = ParseBoolean(rows[GetIndexOf(IS_CUSTOMER)]);
                        }
                        else
                        {
                            item.IsCustomer = true;
                        }

                        if (IsColumnSelected(TAX_EXEMPT))
                        {
                            item.IsTaxExempt = ParseBoolean(rows[GetIndexOf(TAX_EXEMPT)]);
                        }

                        // A repeated name aborts the whole file rather than skipping the row. The
                        // formatted message reaches the user through the catch below.
                        if (names.Contains(item.Name))
                        {
                            throw new Exception(string.Format(TranslationService.GetTranslation("Management.Customers.Import.Error.DuplicateName"), item.Name));
                        }
                        else
                        {
                            names.Add(item.Name);
                        }

                        Customers.Add(item);
                    }

                    OnPropertyChanged("Customers");

                    IsValidated = true;

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // ErrorMessage wraps the exception text in the invalid-content message, while the
                // notification shows the raw exception text.
                ErrorMessage = string.Format(TranslationService.GetTranslation("Management.Customers.Import.Error.InvalidContent"), ex.Message);

                ShowNotification(ex.Message, Pos.Core.NotificationMessageType.Error);

                return false;
            }
        }

        /// <summary>
        /// Both commands call this before doing any work. A missing file is reported as a
        /// Confirmation notification, not as an error.
        /// </summary>
        bool CheckFileAndNotifyIfMissing()
        {
            if (!IsFileSelected)
            {
                ShowNotification(TranslationService.GetTranslation("Management.Customers.Import.Error.FileNotSelected"), Pos.Core.NotificationMessageType.Confirmation);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty input gives false. Otherwise the word lists are tried first, and then the text is
        /// read as an integer where any nonzero value is true: "1" gives true, "0" gives false and
        /// "2" gives true. Text such as "maybe" makes Convert.ToInt32 throw, which aborts
        /// PrepareCustomers.
        /// </summary>
        bool ParseBoolean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (TrueStrings.Contains(text.ToUpper()))
            {
                return true;
            }
            else if (FalseStrings.Contains(text.ToUpper()))
            {
                return false;
            }

            return Convert.ToBoolean(Convert.ToInt32(text));
        }

        /// <summary>
        /// Looks up the header the field is mapped to and finds its position in Headers. Example:
        /// Email mapped to "Mail" in ["Id","Full Name","Mail"] gives 2. An unmapped header gives
        /// -1.
        /// </summary>
        int GetIndexOf(string columnName)
        {
            return Headers.IndexOf(columnsDictionary[columnName].MatchingColumnName);
        }

        /// <summary>
        /// Reads only the first record to fill Headers, then auto-maps fields. Fields with no
        /// matching header keep whatever mapping they already had. On an empty file ReadFields
        /// returns null, so building the list throws and the error is shown as a notification.
        /// </summary>
        void TryParseFile()
        {
            try
            {
                using (TextFieldParser parser = new TextFieldParser(FileName))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(",");
                    parser.TrimWhiteSpace = true;

                    var headers = parser.ReadFields();

                    Headers = new List<string>(headers);

                    if (headers.Any())
                    {
                        foreach (var col in Columns)
                        {
                            if (Headers.Contains(col.ColumnName))
                            {
                                col.MatchingColumnName = col.ColumnName;
                            }
                        }
                    }
                }

                // The IsFileSelected setter ignores its value, because the property is derived
                // from FileName. Both assignments in this method only refresh the bindings.
                IsFileSelected = true;
            }
            catch (Exception ex)
            {
                IsFileSelected = false;

                ShowNotification(ex.Message, Pos.Core.NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// Formats the invalid-field message using the translated label for the given field name.
        /// </summary>
        static Exception GetFieldException(string fieldName)
        {
            return new Exception(string.Format(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.InvalidField"),
                                                           TranslationService.GetTranslation($"Management.Products.Import.Csv.Fields.{fieldName}")));
        }

        /// <summary>
        /// Reads the selection state of the field's CSVHeader from columnsDictionary, so it needs
        /// PrepareCustomers to have built that dictionary.
        /// </summary>
        bool IsColumnSelected(string columnName)
        {
            return columnsDictionary[columnName].IsSelected;
        }

        public bool IsPreviewVisible
        {
            get
            {
                // Both flags must be true, so a successful parse alone does not show the preview.
                // OnPreview also has to set the flag.
                return IsValidated && _isPreviewVisible;
            }
            set
            {
                _isPreviewVisible = value;
                OnPropertyChanged("IsPreviewVisible");
            }
        }

        public List<CSVHeader> Columns
        {
            get
            {
                return _columns;
            }
            private set
            {
                _columns = value;
                OnPropertyChanged("Headers");
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;

                OnPropertyChanged("FileName");

                // Every assignment re-reads the headers, so choosing a new file remaps fields
                // immediately.
                TryParseFile();
            }
        }

        public bool IsFileSelected
        {
            get
            {
                return !string.IsNullOrEmpty(FileName);
            }
            set
            {
                OnPropertyChanged("IsFileSelected");
                OnPropertyChanged("IsFileSelectedAndNotBusy");
            }
        }

        public List<string> Headers
        {
            get
            {
                return _headers;
            }
            set
            {
                _headers = value;
                OnPropertyChanged("Headers");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public bool IsImportCompleted
        {
            get
            {
                return _isImportCompleted;
            }
            set
            {
                _isImportCompleted = value;
                OnPropertyChanged("IsImportCompleted");
            }
        }

        public bool IsValidated
        {
            get
            {
                return _isValidated;
            }
            set
            {
                _isValidated = value;
                OnPropertyChanged("IsValidated");
            }
        }

        /// <summary>
        /// Reads FileName directly rather than IsFileSelected, with the same result. Callers must
        /// raise its change by hand, as OnImport does.
        /// </summary>
        public bool IsFileSelectedAndNotBusy => !IsBusy && !string.IsNullOrEmpty(FileName);

        public ObservableCollection<Customer> Customers
        {
            get
            {
                return _customers;
            }
            set
            {
                _customers = value;
                OnPropertyChanged("Customers");
            }
        }
    }
}
