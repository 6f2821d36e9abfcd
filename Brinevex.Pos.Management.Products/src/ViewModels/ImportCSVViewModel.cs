/*
 * Reads a product CSV into unsaved Product objects and then imports them in the background.
 * OnValidate parses the file named by FileName: the first row is a header, every row needs at
 * least 15 fields, and taxes are matched against TaxRates or added to it. The group is looked up
 * by name, and an optional 16th column fills ProductQuantities. Any exception during parsing marks
 * the file invalid. Import is enabled only after a successful validation. OnImport passes Products
 * to ProductFacade.Import on a BackgroundWorker, creates an inventory document when quantities
 * were collected, and on completion publishes ImportCompleteEvent and requests a restart.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class ImportCSVViewModel : ImportViewModelBase
    {
        /// <summary>
        /// The success flag and the failure flag are kept separately so the view can show either
        /// state. Both are false before any validation and after a restart.
        /// </summary>
        private bool _isFileValid;
        private bool _isFileInvalid;

        public RelayCommand Validate { get; set; }
        public RelayCommand Import { get; set; }
        public RelayCommand RestartImport { get; set; }

        public ImportCSVViewModel() : base()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                // Validate needs a chosen file and no running import. Import needs a validated
                // file and no running import.
                Validate = new RelayCommand((x) => OnValidate(), (x) => !string.IsNullOrEmpty(FileName) && !IsBusy);
                Import = new RelayCommand((x) => OnImport(), (x) => IsValidated && !IsBusy);
                RestartImport = new RelayCommand((x) => OnRestartImport());
            }
        }

        /// <summary>
        /// Returns the screen to its starting state, so a new file has to be chosen and validated.
        /// </summary>
        private void OnRestartImport()
        {
            this.FileName = null;
            this.IsFileValid = this.IsFileInvalid = IsValidated = false;

            // IsImportCompleted is cleared through the dispatcher at ContextIdle priority. It
            // therefore changes after the other resets have been processed, not in the same pass.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.IsImportCompleted = false;
            }), DispatcherPriority.ContextIdle);
        }

        private void OnValidate()
        {
            this.IsFileInvalid = this.IsFileInvalid = IsValidated = false;

            try
            {
                bool isFileValid = true;
                // Stays false until the header row has been read. The row read while it is false
                // is skipped.
                bool isFirstLine = false;

                // Products and ProductQuantities are replaced on every run. If an exception stops
                // parsing, Products keeps the rows added before it.
                this.Products = new ObservableCollection<Product>();

                const int totalCSVFields = 15;

                ProductQuantities = new Dictionary<Product, decimal>();

                // TextFieldParser keeps a quoted comma inside one field. It trims whitespace
                // around each field.
                using (var parser = new TextFieldParser(this.FileName))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(",");
                    parser.TrimWhiteSpace = true;

                    while (!parser.EndOfData)
                    {
                        // Validate that CSV contains all fields (total 15)
                        string[] fields = parser.ReadFields();

                        // The length check also runs on the header row. One short row anywhere
                        // throws, and the catch below turns that into an invalid file with
                        // IsValidated false.
                        if (fields.Length < totalCSVFields)
                        {
                            throw new Exception(string.Format("Fields missing in uploaded CSV file. Fields expected: {0}. Fields found: {1}", totalCSVFields, fields.Length));
                        }

                        if (!isFirstLine)
                        {
                            // Skip heading
                            isFirstLine = true;
                            
                            continue;
                        }

                        // Read Taxes, name be in following format: {tax name}:{tax rate}{F/S}, eg: "Default Rate:20F". Tax is fixed if 'F' is specified (rate should be amount instead of percentage), otherwise is percentages.
                        var taxes = new TaxList();

                        // One cell can hold several taxes separated by ';' or '|'. Empty entries
                        // are dropped.
                        if (!string.IsNullOrEmpty(fields[8].Trim()))
                        {
                            foreach (string taxRate in fields[8].Split(new char[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string taxRateValue = taxRate;

                                string taxName = "Imported";

                                // Check if we have tax name in tax rate value
                                if (taxRateValue.Contains(":"))
                                {
                                    // Empty parts are dropped. With two or more parts, the first
                                    // becomes the name and the last the value, so "Default
                                    // Rate:20F" gives name "Default Rate" and value "20F". Without
                                    // a usable colon the name stays "Imported".
                                    string[] arr = taxRateValue.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                                    if (arr.Length >= 2)
                                    {
                                        taxName = arr.First();
                                        taxRateValue = arr.Last();
                                    }
                                }

                                // Remove tax rate F/S value
                                var rateValueWithoutFS = Regex.Replace(taxRateValue, @"[FS]\s*$", "", RegexOptions.IgnoreCase);

                                // Check if tax is of type fixed
                                var isFixed = taxRateValue.IndexOf("F", StringComparison.OrdinalIgnoreCase) >= 0;

                                // A trailing 'F' or 'S' in either case is stripped before parsing,
                                // so "20F" and "20S" parse as 20.
                                var rate = ParseDecimal(rateValueWithoutFS.Replace("F", string.Empty));

                                // Tracing "Default Rate:20F": isFixed is true because the value
                                // contains an F in either case, and the rate is 20. A tax that is
                                // not on total and has the same name, rate and fixed flag is
                                // reused. Otherwise a new Tax is built.
                                var tax = TaxRates.FirstOrDefault(x => x.Name == taxName && x.Rate == rate && x.IsFixed == isFixed && x.IsTaxOnTotal == false);

                                if (tax == null)
                                {
                                    tax = new Tax()
                                    {
                                        Name = taxName,
                                        Rate = rate,
                                        IsFixed = isFixed
                                    };

                                    // Adding it here lets later rows find it, so the same tax text
                                    // on many rows maps to a single Tax instance.
                                    TaxRates.Add(tax);
                                }

                                taxes.Add(tax);
                            }
                        }

                        // Obtain product group
                        var productGroupName = fields[1]?.Trim();

                        // The rest of the row is mapped by column position. Decimals go through
                        // ParseDecimal and flags through ParseBoolean, and the two characters
                        // backslash-n in the description become a line break.
                        var group = GetProductGroupByName(productGroupName);

                        // Create product

                        // CSV column order: Name,Group,Code,Barcodes,Measurement,Cost,Markup,Price,Tax,Tax Inclusivity,Allow price change,Use default quantity,Service,Enabled,Description,Quantity (optional)
                        var product = new Product()
                        {
                            Name = fields[0],
                            Group = group,
                            Code = fields[2],
                            MeasurementUnit = new MeasurementUnit() { Name = fields[4] },
                            Cost = ParseDecimal(fields[5]),
                            Markup = ParseDecimal(fields[6]),
                            Price = ParseDecimal(fields[7]),
                            Taxes = taxes,
                            IsTaxInclusivePrice = ParseBoolean(fields[9]),
                            IsPriceChangeAllowed = ParseBoolean(fields[10]),
                            IsUsingDefaultQuantity = ParseBoolean(fields[11]),
                            IsService = ParseBoolean(fields[12]),
                            IsEnabled = ParseBoolean(fields[13]),
                            Description = fields[14]?.Replace("\\n", Environment.NewLine)
                        };

                        // Barcodes use the same separators as taxes. Repeated entries are dropped
                        // and each barcode is trimmed.
                        if (!string.IsNullOrEmpty(fields[3]))
                        {
                            foreach (string barcode in fields[3].Split(new char[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries).Distinct())
                            {
                                product.Barcodes.Add(new Barcode(barcode.Trim()));
                            }
                        }

                        // The optional 16th column is parsed with the invariant culture, so "12.5"
                        // reads as 12.5 whatever the locale. Text that cannot be parsed is
                        // ignored. Zero or negative quantities are kept only when
                        // UseInventoryCount is set. Each key is a newly created product, so Add
                        // cannot meet a duplicate key.
                        if (fields.Length >= 16)
                        { 
                            var quantity = fields[15];

                            decimal result = default(decimal);

                            if (decimal.TryParse(quantity, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result))
                            {
                                if (this.UseInventoryCount || result > decimal.Zero)
                                {
                                    ProductQuantities.Add(product, result);
                                }
                            }
                        }

                        this.Products.Add(product);
                    }
                }

                // Raised once all rows are in place, so bindings read the complete list.
                OnPropertyChanged(nameof(Products));

                IsValidated = isFileValid;
            }
            catch (Exception exc)
            {
                logger.Error(exc);

                IsValidated = false;
            }

            // After every validation attempt, the two flags hold opposite values.
            this.IsFileValid = IsValidated;
            this.IsFileInvalid = !IsValidated;
        }

        private void OnImport()
        {
            if (Products != null && Products.Count > 0)
            {
                this.IsBusy = true;

                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // Runs on the worker thread. If Import throws, the outer catch leaves
                            // IsImportCompleted false and stores the exception in e.Result.
                            ProductsImportResult results = Singleton<ProductFacade>.Instance.Import(Products);

                            try
                            {
                                // If creating the inventory document fails, the error is logged
                                // and stored for display. The import still counts as completed,
                                // because Import has already returned.
                                if (ProductQuantities.Any())
                                {
                                    // Create inventory document
                                    var document = CreateDocument();

                                    results.DocumentNumber = document.Number;
                                }
                            }
                            catch (Exception exc)
                            {
                                logger.Error(exc);

                                e.Result = exc;
                            }

                            this.IsImportCompleted = true;
                            this.ImportResult = results;
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);

                            this.IsImportCompleted = false;

                            e.Result = exc;
                        }
                        finally
                        {
                            this.IsBusy = false;
                        }
                    });

                    // Runs after DoWork finishes. A stored exception is shown, and only a
                    // completed import publishes ImportCompleteEvent and requests a restart. After
                    // a document failure, both the notification and the completion steps happen.
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        this.IsBusy = false;

                        if (e.Result != null && e.Result is Exception)
                        {
                            this.ShowNotification(((Exception)e.Result).Message, NotificationMessageType.Error);
                        }

                        if (this.IsImportCompleted)
                        {
                            Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<ImportCompleteEvent>().Publish(true);
                            OnRestartRequired(true, null);
                        }
                    });

                    worker.RunWorkerAsync();
                }
            }
            else
            {
                base.ShowNotification(TranslationService.GetTranslation("Management.Products.Onboarding.Import.NoItems"), NotificationMessageType.Info);
            }
        }

        /// <summary>
        /// Any new file name clears the earlier validation, so Import stays disabled until Validate
        /// succeeds on the new file.
        /// </summary>
        public override string FileName
        {
            get
            {
                return base.FileName;
            }
            set
            {
                base.FileName = value;

                this.IsValidated = false;
            }
        }

        public bool IsFileInvalid
        {
            get
            {
                return this._isFileInvalid;
            }
            set
            {
                this._isFileInvalid = value;

                this.OnPropertyChanged(nameof(IsFileInvalid));
            }
        }

        public bool IsFileValid
        {
            get
            {
                return this._isFileValid;
            }
            set
            {
                this._isFileValid = value;

                this.OnPropertyChanged(nameof(IsFileValid));
            }
        }
    }
}
