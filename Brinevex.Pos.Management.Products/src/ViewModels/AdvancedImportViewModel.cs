/*
 * Imports products from a comma-delimited file whose columns the user maps onto built-in product
 * fields and onto fields that import plugins add. Setting FileName reads the header row and
 * pre-maps each field whose name matches a header exactly. Preview and Import both call
 * PrepareProducts, which re-reads the whole file, builds ImportedProduct objects, resolves taxes
 * and duplicates, and fills Products and ProductQuantities. Import then validates products, new
 * groups and new taxes. On a background worker it hands the products to the product facade, then
 * to each plugin, and creates an inventory document when quantities were found. Busy, validation
 * and error state decide which commands run and whether the preview shows.
 */
namespace Brinevex.Pos.Management.Products.ViewModels
{
    using Brinevex.Common.Text;
    using Brinevex.Modularity.Infrastructure;
    using Brinevex.Modularity.Infrastructure.Events;
    using Brinevex.Pos.Common;
    using Brinevex.Pos.Core;
    using Brinevex.Pos.Core.Models;
    using Brinevex.Pos.Core.Models.Import;
    using Brinevex.Pos.Core.Validation;
    using Brinevex.Pos.Facade;
    using Brinevex.Pos.ViewModels;
    using Brinevex.Pos.ViewModels.Import;
    using Microsoft.VisualBasic.FileIO;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class AdvancedImportViewModel : ImportViewModelBase
    {
        private const string NAME = "Name";
        private const string PRODUCT_GROUP = "ProductGroup";
        private const string SKU = "SKU";
        private const string BARCODE = "Barcode";
        private const string MEASUREMENT_UNIT = "MeasurementUnit";
        private const string COST = "Cost";
        private const string MARKUP = "Markup";
        private const string PRICE = "Price";
        private const string TAX = "Tax"; // Can have multiple values separated by ; or | symbol
        private const string IS_TAX_INCLUSIVE_PRICE = "IsTaxInclusivePrice";
        private const string IS_PRICE_CHANGE_ALLOWED = "IsPriceChangeAllowed";
        private const string IS_USING_DEFAULT_QUANTITY = "IsUsingDefaultQuantity";        
        private const string IS_SERVICE = "IsService";
        private const string IS_ENABLED = "IsEnabled";
        private const string DESCRIPTION = "Description";

        /// <summary>
        /// Used only when reading rows and when formatting the field error; a parsed quantity feeds
        /// ProductQuantities and, after import, the inventory document.
        /// </summary>
        private const string QUANTITY = "Quantity";
        
        /// <summary>
        /// Name given to a tax whose cell entry has no "name:" prefix; unnamed entries match
        /// existing rates without comparing names, so this name only appears on newly created
        /// taxes.
        /// </summary>
        private const string IMPORTED_TAX_NAME = "Imported";

        /// <summary>
        /// Raw flag; the public getter also requires IsValidated, so this can be true while the
        /// preview stays hidden.
        /// </summary>
        private bool _isPreviewVisible;
        private List<string> _headers;
        private string _errorMessage;

        /// <summary>
        /// Lookup of Columns by ColumnName, built inside PrepareProducts; ToDictionary throws when
        /// two columns share a ColumnName, which then surfaces as an invalid-content error.
        /// </summary>
        private Dictionary<string, CSVHeader> columnsDictionary;
        /// <summary>
        /// Products already read in the current pass, keyed by SKU with the default case-sensitive
        /// comparer; rows with an empty SKU are not entered.
        /// </summary>
        private Dictionary<string, ImportedProduct> codes;
        /// <summary>
        /// Products already read in the current pass, keyed by name; together with codes it decides
        /// whether a row is a duplicate.
        /// </summary>
        private Dictionary<string, ImportedProduct> names;
        /// <summary>
        /// Resolved once in the constructor; the same plugins supply extra headers and later
        /// receive the products after the facade import.
        /// </summary>
        private List<IProductsImportPlugin> plugins;

        /// <summary>
        /// Built-in fields come first, then plugin-defined ones; each column's MatchingColumnName
        /// names the file header it reads from, and GetIndexOf turns that into a cell index.
        /// </summary>
        public List<CSVHeader> Columns { get; private set; }

        public RelayCommand Import { get; set; }
        public RelayCommand Preview { get; set; }
        public RelayCommand ResetField { get; set; }

        /// <summary>
        /// Assigning a path immediately reads its first line through TryParseFile, so Headers and
        /// the automatic mappings follow the chosen file.
        /// </summary>
        public override string FileName
        {
            get => base.FileName;
            set
            {
                base.FileName = value;
                TryParseFile();
            }
        }

        public List<string> Headers
        {
            get => _headers;
            set
            {
                _headers = value;
                OnPropertyChanged(nameof(Headers));
            }
        }

        public bool IsPreviewVisible
        {
            // Also needs IsValidated, which PrepareProducts sets only after every row was read
            // without error.
            get => IsValidated && _isPreviewVisible;
            set
            {
                _isPreviewVisible = value;

                OnPropertyChanged(nameof(IsPreviewVisible));
            }

        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;

                OnPropertyChanged(nameof(ErrorMessage));

                // Any non-empty error hides the preview; clearing the message does not show it
                // again by itself.
                if (!string.IsNullOrEmpty(value))
                {
                    IsPreviewVisible = false;
                }
            }
        }

        /// <summary>
        /// Derived from FileName; the setter ignores its value and only raises change notifications
        /// for this property and IsFileSelectedAndNotBusy.
        /// </summary>
        public bool IsFileSelected
        {
            get
            {
                return !string.IsNullOrEmpty(FileName);
            }
            set
            {
                OnPropertyChanged(nameof(IsFileSelected));
                OnPropertyChanged(nameof(IsFileSelectedAndNotBusy));
            }
        }

        /// <summary>
        /// Recomputed on each read; the IsBusy override raises its change notification so bound
        /// controls refresh.
        /// </summary>
        public bool IsFileSelectedAndNotBusy => !IsBusy && !string.IsNullOrEmpty(FileName);

        public AdvancedImportViewModel() : base()
        {
            // Name is the only built-in field created as ValidatedCSVHeader, the same type that
            // required plugin headers get below.
            Columns = new List<CSVHeader>(new CSVHeader[] {
                new ValidatedCSVHeader(NAME, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Name")),
                new CSVHeader(PRODUCT_GROUP, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.ProductGroup")),
                new CSVHeader(SKU, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.SKU")),
                new CSVHeader(BARCODE, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Barcode")),
                new CSVHeader(MEASUREMENT_UNIT, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.MeasurementUnit")),
                new CSVHeader(COST, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Cost")),
                new CSVHeader(MARKUP, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Markup")),
                new CSVHeader(PRICE, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Price")),
                new CSVHeader(TAX, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Tax")),
                new CSVHeader(IS_TAX_INCLUSIVE_PRICE, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.IsTaxInclusivePrice")),
                new CSVHeader(IS_PRICE_CHANGE_ALLOWED, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.IsPriceChangeAllowed")),
                new CSVHeader(IS_USING_DEFAULT_QUANTITY, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.IsUsingDefaultQuantity")),
                new CSVHeader(IS_SERVICE, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.IsService")),
                new CSVHeader(IS_ENABLED, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.IsEnabled")),
                new CSVHeader(DESCRIPTION, TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Description"))
            });

            plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IProductsImportPlugin>().ToList();

            // A plugin header becomes a ValidatedCSVHeader when marked required and a plain
            // CSVHeader otherwise.
            Columns.AddRange(plugins.SelectMany(x => x.GetCSVHeaderDefinitions()
                .Select(header =>
                {
                    if (!header.IsRequired)
                    {
                        return new CSVHeader(header.ColumnName, header.DisplayName);
                    }

                    return new ValidatedCSVHeader(header.ColumnName, header.DisplayName);
                })));

            // Both commands are enabled only while a file is chosen and no import is running.
            Import = new RelayCommand(x => OnImport(), x => IsFileSelected && !IsBusy);

            Preview = new RelayCommand(x => OnPreview(), x => IsFileSelected && !IsBusy);

            // The command parameter must be the CSVHeader to unmap; the field stays unmapped until
            // a header is picked again.
            ResetField = new RelayCommand(x => OnResetField((CSVHeader)x));           
        }

        private void OnResetField(CSVHeader field)
        {
            field.MatchingColumnName = null;
        }

        private void OnPreview()
        {
            if (!CheckFileAndNotifyIfMissing())
            {
                return;
            }

            // IsValidated is cleared before parsing so a failed pass leaves the preview hidden,
            // since its getter requires validation.
            ErrorMessage = null;
            IsValidated = false;          

            IsPreviewVisible = PrepareProducts();
        }

        private void OnImport()
        {
            // Blocks re-entry while an import runs; IsBusy is then set before parsing so both
            // commands stay disabled for the whole import.
            if (IsBusy || !CheckFileAndNotifyIfMissing())
            {
                return;
            }

            IsBusy = true;

            // We need to validate products before we make any changes
            if (PrepareProducts())
            {
                // An empty product list shows a warning and clears the busy flag here; the
                // validation returns below rely on Validate clearing it instead.
                if (!Products.Any())
                {
                    ShowNotification(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.FileNotSelected"), NotificationMessageType.Warning);
                    IsBusy = false;
                    return;
                }

                if (!Validate(Products))
                {
                    return;
                }

                // Only groups and taxes with a null Id are checked; Distinct makes an instance
                // shared by several products get validated once.
                if (!Validate(Products.Where(x => x.Group != null && x.Group.Id == null).Select(x => x.Group).Distinct()))
                {
                    return;
                }

                if (!Validate(Products.SelectMany(x => x.Taxes).Where(x => x.Id == null).Distinct()))
                {
                    return;
                }

                // Reset before the worker starts; the completion handler uses it to decide whether
                // to publish ImportCompleteEvent and request a restart.
                IsImportCompleted = false;

                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {                            
                            // Import common product data
                            var result = Singleton<ProductFacade>.Instance.Import(Products);

                            // Import additional data for each plugin (for example: custom product fields)
                            plugins.ForEach(plugin =>
                            {
                                // Plugins run only after the facade import returns; if the facade
                                // or any plugin throws, the outer catch marks the import
                                // incomplete.
                                plugin.Import(Products.Cast<ImportedProduct>());                                   
                            });

                            // Document creation has its own catch, so a failure here is reported
                            // through e.Result while IsImportCompleted is still set and the import
                            // result kept.
                            try
                            {
                                // Create inventory document if there is any product with quantity
                                if (ProductQuantities.Any())
                                {
                                    var document = CreateDocument();
                                    // The new inventory document's number is copied onto the
                                    // import result.
                                    result.DocumentNumber = document.Number;
                                }
                            }
                            catch(Exception ex)
                            {
                                logger.Error(ex);

                                e.Result = ex;
                            }

                            IsImportCompleted = true;

                            ImportResult = result;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            IsImportCompleted = false;

                            e.Result = ex;
                        }
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result holds the exception from either catch in DoWork; only its
                        // message is shown.
                        if (e.Result != null && e.Result is Exception ex)
                        {
                            ShowNotification(ex.Message, NotificationMessageType.Error);
                        }

                        // Publish and restart happen for any completed import, including one whose
                        // inventory document failed.
                        if (IsImportCompleted)
                        {
                            EventAggregator.Instance.GetEvent<ImportCompleteEvent>().Publish(true);
                            ViewModelBase.OnRestartRequired(true);
                        }

                        // Cleared in every outcome, which re-enables the commands.
                        IsBusy = false;
                    };

                    worker.RunWorkerAsync();
                }

                return;
            };

            IsBusy = false;
        }

        /// <summary>
        /// Runs ModelValidator over all items; on failure it builds a message from a translation
        /// key ending in the item type name (for Products that is "Product"), shows an error dialog
        /// with the validator's message and clears IsBusy, so callers only need to return.
        /// </summary>
        private bool Validate<T>(IEnumerable<T> items)
        {
            var result = ModelValidator.ValidateMany(items);

            // If validation failed
            if (!result.IsValid)
            {
                string message = string.Format(TranslationService.GetTranslation($"Management.Products.Import.Csv.Error.Validation.{typeof(T).Name}"), result.Data);

                ShowDialog(message + "\n" + result.Message + "\n\n" + TranslationService.GetTranslation("Validations.InvalidValue.TryAgain"), result.Error, System.Windows.MessageBoxButton.OK, DialogType.Error);

                IsBusy = false;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Overridden so each busy change also notifies IsFileSelectedAndNotBusy.
        /// </summary>
        public override bool IsBusy
        {
            get => base.IsBusy;
            set
            {
                base.IsBusy = value;

                OnPropertyChanged(nameof(IsFileSelectedAndNotBusy));
            }
        }

        /// <summary>
        /// Re-reads the whole file on each call, rebuilding Products, ProductQuantities and both
        /// duplicate lookups, so Preview and Import never reuse an earlier pass. Returns true and
        /// sets IsValidated only when all rows parse; a CSVFileException shows its own message, any
        /// other exception, such as a row too short for a mapped column, becomes an invalid-content
        /// error, and both return false.
        /// </summary>
        private bool PrepareProducts()
        {
            // Make checks
            if (Columns.Any(x => !x.IsValid))
            {
                // Checked before the file is opened, so an invalid column mapping aborts with no
                // rows read.
                ErrorMessage = TranslationService.GetTranslation("Management.Products.Import.Csv.Error.RequiredFields");
                ShowNotification(ErrorMessage, NotificationMessageType.Error);
                return false;
            }

            try
            {
                // First header is the name of the columns

                Products = new ObservableCollection<Product>();

                ProductQuantities = new Dictionary<Product, decimal>();

                columnsDictionary = Columns.ToDictionary(x => x.ColumnName);

                // The first record is the header row; this flag skips it so only data rows become
                // products.
                bool skipHeader = false;

                codes = new Dictionary<string, ImportedProduct>();
                names = new Dictionary<string, ImportedProduct>();

                using (var csvParser = new TextFieldParser(FileName))
                {
                    csvParser.TextFieldType = FieldType.Delimited;
                    // Fields are comma-separated, and TrimWhiteSpace strips spaces around each
                    // value before it is used.
                    csvParser.SetDelimiters(",");

                    csvParser.TrimWhiteSpace = true;

                    while (!csvParser.EndOfData)
                    {
                        string[] split = csvParser.ReadFields();

                        if (!skipHeader)
                        {
                            skipHeader = true;
                        }
                        else
                        {
                            ProductGroup productGroup = null;

                            if (IsColumnSelected(PRODUCT_GROUP))
                            {
                                productGroup = GetProductGroupByName(split[GetIndexOf(PRODUCT_GROUP)]);
                            }

                            var taxes = new TaxList();

                            if (IsColumnSelected(TAX))
                            {
                                try
                                {
                                    // The cell may hold several taxes separated by ";" or "|",
                                    // each optionally "name:rate", with an F marking a fixed
                                    // amount; for example "VAT:20;5F" gives a tax named VAT with
                                    // rate 20 and an unnamed fixed tax of 5.
                                    foreach (var splitTax in split[GetIndexOf(TAX)].Split(new char[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        var importedTax = splitTax;
                                        var taxName = IMPORTED_TAX_NAME;
                                        var isTaxNameSpecified = false;
                                        if (splitTax.Contains(":"))
                                        {
                                            var nameSplit = splitTax.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                                            // Middle parts are ignored, so "A:B:20" yields name A
                                            // and rate 20; with fewer than two non-empty parts the
                                            // whole entry is used as the rate under the default
                                            // name.
                                            if (nameSplit.Length >= 2)
                                            {
                                                taxName = nameSplit.First();
                                                importedTax = nameSplit.Last();
                                                isTaxNameSpecified = true;
                                            }
                                        }
                                        var justRate = Regex.Replace(importedTax, @"/\d+\.?\d*/", "");
                                        // An F or f anywhere in the rate part marks the tax fixed;
                                        // the letters are then removed before parsing.
                                        var isFixed = importedTax.IndexOf("F", StringComparison.OrdinalIgnoreCase) >= 0;
                                        var rate = ParseDecimal(justRate.Replace("F", string.Empty).Replace("f", string.Empty));
                                        // An existing tax matches when rate and fixed flag are
                                        // equal and it is not a tax on total; a given name must
                                        // also match ignoring case, so an unnamed "20" reuses any
                                        // matching non-fixed tax with rate 20 whatever its name.
                                        var tax = TaxRates.FirstOrDefault(x => {
                                            if(isTaxNameSpecified && !taxName.Equals(x.Name, StringComparison.OrdinalIgnoreCase))
                                            {
                                                return false;
                                            }
                                            return x.Rate == rate && x.IsFixed == isFixed && x.IsTaxOnTotal == false;
                                        });

                                        if (tax == null)
                                        {
                                            tax = new Tax { Name = taxName, Rate = rate, IsFixed = isFixed };
                                            // Added to TaxRates so later rows with the same rate
                                            // and name reuse this instance, which Distinct in
                                            // OnImport then validates once.
                                            TaxRates.Add(tax);
                                        }

                                        taxes.Add(tax);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure in the Tax cell, including a bad cell index or
                                    // rate, is reported as an invalid Tax field.
                                    logger.Error(ex);

                                    throw GetFieldException(TAX);
                                }
                            }

                            var product = new ImportedProduct
                            {
                                Group = productGroup,
                                Taxes = taxes
                            };

                            // Read without an IsColumnSelected check, so the Name mapping must
                            // resolve to a header index.
                            product.Name = split[GetIndexOf(NAME)];

                            if (IsColumnSelected(SKU))
                            {
                                product.Code = split[GetIndexOf(SKU)];
                            }

                            if (IsColumnSelected(MEASUREMENT_UNIT))
                            {
                                product.MeasurementUnit = new MeasurementUnit { Name = split[GetIndexOf(MEASUREMENT_UNIT)] };
                            }

                            if (IsColumnSelected(COST))
                            {
                                // Parse failures are wrapped as a field-specific error; reading
                                // the cell happens before the call, so an index error is not
                                // wrapped.
                                product.Cost = TryParseDecimal(COST, split[GetIndexOf(COST)]);
                            }

                            if (IsColumnSelected(PRICE))
                            {
                                product.Price = TryParseDecimal(PRICE, split[GetIndexOf(PRICE)]);
                            }

                            if (IsColumnSelected(MARKUP))
                            {
                                product.Markup = TryParseDecimal(MARKUP, split[GetIndexOf(MARKUP)]);
                            }

                            if (IsColumnSelected(IS_ENABLED))
                            {
                                product.IsEnabled = TryParseBoolean(IS_ENABLED, split[GetIndexOf(IS_ENABLED)]);
                            }

                            if (IsColumnSelected(IS_TAX_INCLUSIVE_PRICE))
                            {
                                product.IsTaxInclusivePrice = TryParseBoolean(IS_TAX_INCLUSIVE_PRICE, split[GetIndexOf(IS_TAX_INCLUSIVE_PRICE)]);
                            }

                            if (IsColumnSelected(IS_PRICE_CHANGE_ALLOWED))
                            {
                                product.IsPriceChangeAllowed = TryParseBoolean(IS_PRICE_CHANGE_ALLOWED, split[GetIndexOf(IS_PRICE_CHANGE_ALLOWED)]);
                            }

                            if (IsColumnSelected(IS_USING_DEFAULT_QUANTITY))
                            {
                                product.IsUsingDefaultQuantity = TryParseBoolean(IS_USING_DEFAULT_QUANTITY, split[GetIndexOf(IS_USING_DEFAULT_QUANTITY)]);
                            }

                            if (IsColumnSelected(IS_SERVICE))
                            {
                                product.IsService = TryParseBoolean(IS_SERVICE, split[GetIndexOf(IS_SERVICE)]);
                            }

                            if (IsColumnSelected(DESCRIPTION))
                            {
                                // Literal backslash-n sequences in the cell become real line
                                // breaks.
                                product.Description = split[GetIndexOf(DESCRIPTION)]?.Replace("\\n", Environment.NewLine);
                            }

                            if (IsColumnSelected(QUANTITY))
                            {
                                var quantityValue = split[GetIndexOf(QUANTITY)];
                                // An empty cell leaves Quantity null, so the product adds nothing
                                // to the inventory document.
                                if (!String.IsNullOrEmpty(quantityValue))
                                {
                                    product.Quantity = TryParseDecimal(QUANTITY, quantityValue);
                                }
                            }

                            if (IsColumnSelected(BARCODE))
                            {
                                // Values are split on ";" or "|", and Distinct drops repeated
                                // entries within one cell before each is trimmed.
                                foreach (var code in split[GetIndexOf(BARCODE)].Split(new char[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries).Distinct())
                                {
                                    product.Barcodes.Add(new Barcode(code.Trim()));
                                }
                            }

                            // A row is a duplicate when its name, or else its non-empty SKU, was
                            // already seen in this pass; both comparisons are case-sensitive.
                            if (TryFindDuplicate(product, out ImportedProduct existing))
                            {
                                // Process duplicate

                                if (SkipDuplicates)
                                {
                                    // Skipped and merged rows are neither registered in the
                                    // lookups nor added to Products.
                                    continue;
                                }
                                else if (MergeDuplicates)
                                {
                                    // Merge copies only barcodes and quantity into the earlier
                                    // product; every other field of this row is dropped.
                                    Merge(product, existing);
                                    continue;
                                }

                                // With neither option set, a duplicate always throws: a name match
                                // throws here, otherwise the match came from the SKU and the next
                                // branch throws.
                                if (names.ContainsKey(product.Name))
                                {
                                    throw new CSVFileException(string.Format(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.DuplicateName"), product.Name));
                                }
                                else if (!string.IsNullOrEmpty(product.Code) && codes.ContainsKey(product.Code))
                                {
                                    throw new CSVFileException(string.Format(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.DuplicateSKU"), product.Code, product.Name));
                                }
                            }
                            else
                            {
                                // Only first occurrences are registered, so later duplicates
                                // always resolve against the first row with that name or SKU.
                                names.Add(product.Name, product);

                                if (!string.IsNullOrEmpty(product.Code))
                                {
                                    codes.Add(product.Code, product);
                                }

                                // Only qualifying quantities are recorded for the inventory
                                // document created after import.
                                if(HasQuantity(product))
                                {
                                    ProductQuantities.Add(product, product.Quantity.Value);
                                }
                            }

                            // Keeps the raw cell text of every selected column, plugin columns
                            // included, keyed by ColumnName.
                            product.Columns = new NameValueCollection();

                            Columns.ForEach(column =>
                            {
                                if(IsColumnSelected(column.ColumnName))
                                {
                                    product.Columns.Add(column.ColumnName, split[GetIndexOf(column.ColumnName)]);
                                }
                            });

                            Products.Add(product);
                        }
                    }

                    // Raised once after all rows are read so bindings see the finished list.
                    OnPropertyChanged(nameof(Products));

                    IsValidated = true;

                    return true;
                }

            }
            catch (CSVFileException csvEx)
            {
                ErrorMessage = csvEx.Message;
                ShowNotification(csvEx.Message, NotificationMessageType.Error);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ErrorMessage = string.Format(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.InvalidContent"), ex.Message);
                ShowNotification(ex.Message, NotificationMessageType.Error);

                return false;
            }
        }

        /// <summary>
        /// Looks up the name first, then the SKU when it is non-empty; the out value is the earlier
        /// product that matched, or null.
        /// </summary>
        private bool TryFindDuplicate(ImportedProduct product, out ImportedProduct existing)
        {
            if (names.TryGetValue(product.Name, out existing))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(product?.Code) && codes.TryGetValue(product.Code, out existing))
            {
                return true;
            }

            existing = null;
            return false;
        }

        /// <summary>
        /// Without inventory counting only positive quantities count, so 0 or -2 are ignored; with
        /// UseInventoryCount any present value, zero included, counts. A null quantity never
        /// counts.
        /// </summary>
        private bool HasQuantity(ImportedProduct product)
        {
            if (product.Quantity.HasValue)
            {
                // Quantity will be filled, either it has value greater than 0, or explicitly using inventory count so any value can be added
                if (!UseInventoryCount)
                {
                    return product.Quantity.Value > Decimal.Zero;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds source barcodes the target lacks, comparing values ignoring case, and sums
        /// qualifying quantities: a target recorded with 5 plus a source of 3 gives 8 in both
        /// ProductQuantities and target.Quantity; a target with no recorded quantity starts from 0,
        /// ends at 3 and gains an entry.
        /// </summary>
        private void Merge(ImportedProduct source, ImportedProduct target)
        {
            foreach (var barcode in source.Barcodes)
            {
                if (!target.Barcodes.Any(x => x.Value.Equals(barcode.Value, StringComparison.OrdinalIgnoreCase)))
                {
                    target.Barcodes.Add(barcode);
                }
            }

            if (HasQuantity(source))
            {
                ProductQuantities.TryGetValue(target, out decimal quantity);
                decimal newQuantity = quantity + source.Quantity.Value;
                ProductQuantities[target] = newQuantity;
                target.Quantity = newQuantity;
            }
        }

        /// <summary>
        /// Logs the original error and turns any parse failure into a CSVFileException naming the
        /// field, whose message the catch in PrepareProducts shows.
        /// </summary>
        private decimal TryParseDecimal(string fieldName, string val)
        {
            try
            {
                return ParseDecimal(val);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                throw GetFieldException(fieldName);
            }
        }

        /// <summary>
        /// Boolean counterpart of TryParseDecimal, with the same logging and field-specific
        /// exception.
        /// </summary>
        private bool TryParseBoolean(string fieldName, string val)
        {
            try
            {
                return ParseBoolean(val);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                throw GetFieldException(fieldName);
            }
        }

        /// <summary>
        /// The field's display text is looked up under "Management.Products.Import.Csv.Fields."
        /// plus the column name, so each field passed here needs a translation key of that form.
        /// </summary>
        private static Exception GetFieldException(string fieldName)
        {
            return new CSVFileException(string.Format(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.InvalidField"), TranslationService.GetTranslation("Management.Products.Import.Csv.Fields." + fieldName)));
        }

        /// <summary>
        /// Depends on columnsDictionary, which exists only once PrepareProducts has built it.
        /// </summary>
        private bool IsColumnSelected(string columnName)
        {
            // Quantity is offered only by a products import plugin (the stock module); without
            // it the column counts as not selected.
            return columnsDictionary.TryGetValue(columnName, out var column) && column.IsSelected;
        }

        /// <summary>
        /// Shows a warning and returns false when no file is chosen, so both commands stop before
        /// changing any state.
        /// </summary>
        private bool CheckFileAndNotifyIfMissing()
        {
            if (!IsFileSelected)
            {
                ShowNotification(TranslationService.GetTranslation("Management.Products.Import.Csv.Error.FileNotSelected"), NotificationMessageType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the column's chosen header to its position in the header row; an unmapped header
        /// gives -1, and indexing a row with it throws, which PrepareProducts reports as an error.
        /// </summary>
        private int GetIndexOf(string columnName)
        {
            return Headers.IndexOf(columnsDictionary[columnName].MatchingColumnName);
        }

        /// <summary>
        /// Reads only the first record as the header list and maps each column whose ColumnName
        /// equals a header exactly, case-sensitively; other columns keep their current mapping. Any
        /// read failure is shown as a notification.
        /// </summary>
        private void TryParseFile()
        {
            try
            {
                using (var csvParser = new TextFieldParser(FileName))
                {
                    csvParser.TextFieldType = FieldType.Delimited;
                    csvParser.SetDelimiters(",");

                    csvParser.TrimWhiteSpace = true;

                    string[] split = csvParser.ReadFields();

                    Headers = new List<string>(split);

                    if (split.Any())
                    {
                        foreach (var column in Columns)
                        {
                            if (Headers.Contains(column.ColumnName))
                            {
                                column.MatchingColumnName = column.ColumnName;
                            }
                        }
                    }
                }

                // Only raises change notifications; the value stays derived from FileName, so
                // after the failure below a file still counts as selected.
                IsFileSelected = true;
            }
            catch (Exception ex)
            {
                IsFileSelected = false;
                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }
    }
}
