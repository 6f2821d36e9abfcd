/*
 * Management list view model for customers. It keeps two collections: `customers`, the full set
 * loaded lazily by the Items getter, and Items, the visible and possibly filtered rows bound to
 * the view. Setting SearchText rebuilds Items from `customers` using the field chosen in
 * SearchOption, and clearing it restores the full set. Delete, AddCustomer and UpdateCustomer
 * change both collections together, and Export writes `customers` to a CSV file. OnRefresh drops
 * Items so the next read reloads everything from the facade.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Brinevex.Pos.Management.Customers.ViewModels
{
    public class CustomersViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Rows shown in the view; while a search is active this is a subset of `customers`.
        /// </summary>
        private ObservableCollection<Customer> _items;

        private Customer _selectedItem;

        private string _searchText;

        private List<CustomerSearchOption> _searchOptions;

        /// <summary>
        /// Full loaded set that searches filter from; edits replace it with a new list rather than
        /// mutating it. Stays null until the Items getter first loads it.
        /// </summary>
        private IEnumerable<Customer> customers;

        public RelayCommand ClearSearch { get; set; }

        public RelayCommand Delete { get; set; }

        public RelayCommand Import { get; set; }

        public RelayCommand Export { get; set; }

        public CustomersViewModel()
        {
            if (IsInDesignMode)
            {
                // Designer sample rows; because _items is already set, the Items getter never
                // loads from the facade in this case and `customers` stays null.
                _items = new ObservableCollection<Customer>(
                    new[]
                    {
                        new Customer{Name = "Customer 1", StreetName = "Unknown street 1", City = "Belgrade", Country = new Country { Name = "Serbia" }},
                        new Customer{Name = "Customer 2", StreetName = "Unknown street 2", City = "Belgrade", Country = new Country {  Name ="Serbia" } },
                    });
            }
  
            BindCommands();
        }

        void BindCommands()
        {
            ClearSearch = new RelayCommand(x =>
            {
                SearchText = string.Empty;
            });

            // The second lambda is CanExecute, so Delete is disabled while nothing is selected.
            Delete = new RelayCommand(x =>
            {
                OnDelete();
            }, x =>
            {
                return SelectedItem != null;
            });

            Import = new RelayCommand(x =>
            {
                OnImport();
            });

            Export = new RelayCommand(x =>
            {
                OnExport();
            });
        }

        void OnDelete()
        {
            // Deletes only when the dialog returns true; false or null cancels. The customer name
            // fills the placeholder in the translated message.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("Management.Customers.Delete.Confirmation"), SelectedItem.Name),
                    TranslationService.GetTranslation("Management.Customers.Delete"),
                    System.Windows.MessageBoxButton.YesNo,
                    DialogType.Question) == true)
            {
                try
                {
                    // The facade delete runs first; if it throws, neither collection is touched
                    // and only the error is shown.
                    Singleton<CustomerFacade>.Instance.Delete(SelectedItem);

                    // Every entry that Equals the selection is dropped from the full set, so a
                    // later cleared search will not bring it back.
                    customers = customers.Where(c => !Equals(c, SelectedItem)).ToList();

                    Items.Remove(SelectedItem);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(string.Format(TranslationService.GetTranslation("Management.Customers.Delete.Error"), ex.Message), NotificationMessageType.Error);
                }
            }
        }

        void OnImport()
        {
            // Hides the on-screen keyboard, with all three flags false, before the import view
            // opens.
            ToggleKeyboard(false, false, false);

            var view = BrinevexContainer.GetInstance<IImportCustomers>();
     
            OpenView(TranslationService.GetTranslation("Management.Customers.Import.Title"), view);
        }

        void OnExport()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = "customers",
                AddExtension = true,
                DefaultExt = "csv",
                Filter = "Comma separated files(*.csv)|*.csv|All files (*.*)|*.*"
            };

            // Show save file dialog box
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // Column order must match the row array below; both have 17 entries, with the
                    // last three being flags.
                    var header = new[] { "Name", "Code", "TaxNumber", "StreetName", "BuildingNumber", "AdditionalStreetName", "PlotIdentification", "PostalCode", "City", "CitySubdivisionName",
                        "CountrySubentity", "Country", "Email", "Phone", "IsEnabled", "IsCustomer", "IsTaxExempt" };

                    var sb = new StringBuilder();
                    sb.AppendLine(string.Join(",", header));

                    // Exports the full set, not the filtered Items, so an active search does not
                    // narrow the file.
                    foreach (var item in customers)
                    {
                        // string.Join turns null fields into empty cells between commas, and each
                        // boolean is written as 1 or 0.
                        var line = string.Join(",", new[]
                        {
                            ToValidString(item.Name),
                            ToValidString(item.Code),
                            ToValidString(item.TaxNumber),
                            ToValidString(item.StreetName),
                            ToValidString(item.BuildingNumber),
                            ToValidString(item.AdditionalStreetName),
                            ToValidString(item.PlotIdentification),
                            ToValidString(item.PostalCode),
                            ToValidString(item.City),
                            ToValidString(item.CitySubdivisionName),
                            ToValidString(item.CountrySubentity),
                            ToValidString(item.Country?.Name),
                            ToValidString(item.Email),
                            ToValidString(item.PhoneNumber),
                            item.IsEnabled ? "1": "0",
                            item.IsCustomer ? "1": "0",
                            item.IsTaxExempt ? "1" : "0"
                        });

                        sb.AppendLine(line);
                    }

                    // Overwrites any existing file; this File.WriteAllText overload writes UTF-8
                    // without a byte order mark.
                    File.WriteAllText(dialog.FileName, sb.ToString());

                    ShowNotification(string.Format(TranslationService.GetTranslation("Management.Customers.Export.Completed"), dialog.FileName), NotificationMessageType.Success);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Quotes a value only when it contains a comma: for example, Main St, 5 is written wrapped
        /// in double quotes, while Main St 5 is written as is. Null is returned unchanged, and any
        /// other characters pass through untouched.
        /// </summary>
        static string ToValidString(string input)
        {
            if (input == null)
                return input;

            if (input.IndexOf(",") < 0)
            {
                return input;
            }

            return "\"" + input + "\"";
        }

        /// <summary>
        /// Refills the existing collection rather than replacing it, so the bound
        /// ObservableCollection instance stays the same.
        /// </summary>
        void SearchCustomers(string value)
        {
            Items.Clear();

            foreach (var item in customers.Where(customer => IsMatch(customer, value)))
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Case-insensitive substring match, done by upper-casing both sides; for example, ann
        /// matches JoANNa. Name is assumed non-null, while the other fields count null as no match.
        /// SearchOption is only assigned on the first read of SearchOptions, so that list must be
        /// read before any search.
        /// </summary>
        bool IsMatch(Customer customer, string value)
        {
            switch (SearchOption.Type)
            {
                case CustomerSearchOption.SearchOptionType.Name: return customer.Name.ToUpper().Contains(value.ToUpper());
                case CustomerSearchOption.SearchOptionType.TaxNumber: return customer.TaxNumber?.ToUpper().Contains(value.ToUpper()) ?? false;
                case CustomerSearchOption.SearchOptionType.PhoneNumber: return customer.PhoneNumber?.ToUpper().Contains(value.ToUpper()) ?? false;
                case CustomerSearchOption.SearchOptionType.Email: return customer.Email?.ToUpper().Contains(value.ToUpper()) ?? false;
                default:
                    return false;
            }
        }

        #region Properties

        public ObservableCollection<Customer> Items
        {
            get
            {
                // Waaan to lazy init on first load
                if (_items == null)
                {
                    // One facade call fills both collections, so they share the same Customer
                    // objects.
                    customers = Singleton<CustomerFacade>.Instance.GetCustomers();

                    _items = new ObservableCollection<Customer>(customers);
                }

                return _items;
            }
            set
            {
                // Assigning null, as OnRefresh does, makes the next read reload from the facade.
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Customer SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Acts only on a real change, so assigning the same text does not filter again.
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // IsSearchInProgress is derived from SearchText and has no setter, so it is
                    // notified here.
                    OnPropertyChanged(nameof(IsSearchInProgress));

                    if (!string.IsNullOrEmpty(value))
                    {
                        SearchCustomers(value);
                    }
                    else
                    {
                        // Null or empty text restores every customer from the full set.
                        Items.Clear();

                        foreach (var item in customers)
                        {
                            Items.Add(item);
                        }
                    }
                }
            }
        }

        public bool IsSearchInProgress
        {
            get
            {
                return !string.IsNullOrEmpty(SearchText);
            }
        }

        public List<CustomerSearchOption> SearchOptions
        {
            get
            {
                if (_searchOptions == null)
                {
                    _searchOptions = new List<CustomerSearchOption>(new[]
                    {
                        new CustomerSearchOption
                        {
                            Name = TranslationService.GetTranslation("Management.Customers.Customer.General.Name"),
                            Type =  CustomerSearchOption.SearchOptionType.Name
                        },
                         new CustomerSearchOption
                        {
                             Name =TranslationService.GetTranslation("Management.Customers.Customer.General.TaxNumber"),
                             Type =  CustomerSearchOption.SearchOptionType.TaxNumber
                         },
                        new CustomerSearchOption
                        {
                            Name =TranslationService.GetTranslation("Management.Customers.Customer.General.PhoneNumber"),
                            Type =  CustomerSearchOption.SearchOptionType.PhoneNumber
                        },
                         new CustomerSearchOption
                        {
                             Name =TranslationService.GetTranslation("Management.Customers.Customer.General.Email"),
                             Type =  CustomerSearchOption.SearchOptionType.Email
                         }
                    });

                    // On the first read, the Name option becomes the default search field.
                    SearchOption = _searchOptions[0];
                }

                return _searchOptions;
            }
        }

        public class CustomerSearchOption
        {
            public string Name { get; set; }

            public SearchOptionType Type { get; set; }

            /// <summary>
            /// IsMatch switches on this value; any value without a case matches nothing.
            /// </summary>
            public enum SearchOptionType
            {
                TaxNumber,
                Name,
                PhoneNumber,
                Email
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; it is read when the next search runs.
        /// </summary>
        public CustomerSearchOption SearchOption { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The new customer is appended to Items even when an active search would not match it,
        /// then added to the full set and selected.
        /// </summary>
        public void AddCustomer(Customer customer)
        {
            Items.Add(customer);

            customers = customers.Concat(new[] { customer }).ToList();

            ShowNotification(
                TranslationService.GetTranslation("Management.Customers.Customer.Saved.Created"), NotificationMessageType.Success);

            SelectedItem = customer;
        }

        /// <summary>
        /// Precondition: SelectedItem is the customer being replaced and is present in Items.
        /// Otherwise IndexOf returns -1 and the indexer assignment throws
        /// ArgumentOutOfRangeException. The replacement keeps the same position in both
        /// collections.
        /// </summary>
        public void UpdateCustomer(Customer customer)
        {
            var index = Items.IndexOf(SelectedItem);

            customers = customers.Select(c => Equals(c, SelectedItem) ? customer : c).ToList();

            Items[index] = customer;

            ShowNotification(
                TranslationService.GetTranslation("Management.Customers.Customer.Saved.Updated"), NotificationMessageType.Success);

            SelectedItem = customer;
        }

        /// <summary>
        /// Clear resets the current rows, then assigning null raises an Items change, so the view's
        /// next read reloads from the facade; SearchText is left as it was.
        /// </summary>
        public void OnRefresh()
        {
            Items.Clear();

            Items = null;
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();
        }

        #endregion
    }
}
