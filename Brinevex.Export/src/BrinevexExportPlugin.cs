/*
 * Exports every product returned by the product service to a CSV file that the user picks in a
 * save dialog. Export shows the dialog and turns the outcome into an ExportProductsResult.
 * CreateExportFile builds the whole file in memory: fifteen fixed columns, then the columns
 * contributed by each resolved IProductsImportPlugin, with each row filled in the same plugin
 * order. The static helpers format decimals, booleans and text that contains commas so they fit
 * the comma-separated layout. The group resolver is created on first use and kept for the life of
 * the instance.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Products;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;

namespace Brinevex.Export
{
    public class BrinevexExportPlugin : IExportPlugin
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static Geometry _icon;

        /// <summary>
        /// Runs once for the type, so all instances share one frozen Geometry that can't be changed
        /// and can be used from any thread.
        /// </summary>
        static BrinevexExportPlugin()
        {
            _icon = Geometry.Parse("M569.3,149.8V79.3L10,152.7v696l559.3,71.9v-71.6H990v-69.7v-0.1v-140v-69.8V429.3v-69.8V219.2v-5.5v-63.9L569.3,149.8L569.3,149.8z M392.2,650.1h-71.8l-50.1-116.8L217,650.1h-66.8l87.2-154.8L163.6,343H232l44.6,102.6L315.5,343h76.8l-81.8,146.9L392.2,650.1z M709.9,779.3H569.3v-140h140.6L709.9,779.3L709.9,779.3z M709.9,569.5H569.3V429.3h140.6L709.9,569.5L709.9,569.5z M709.9,359.6H569.3V219.2h140.6L709.9,359.6L709.9,359.6z M920.4,779.3H779.5v-140h140.9V779.3z M920.4,569.5H779.5V429.3h140.9V569.5z M920.4,359.6H779.5V219.2h140.9V359.6z");

            // Freeze the Geometry for performance benefits
            _icon.Freeze();
        }

        /// <summary>
        /// Refilled on each CreateExportFile call and read for both the header and every row, so
        /// both use one plugin list in one order.
        /// </summary>
        private List<IProductsImportPlugin> plugins;

        private ProductGroupResolver _productGroupResolver;

        /// <summary>
        /// Creates one resolver on first access and reuses it for every later export by this
        /// instance.
        /// </summary>
        private ProductGroupResolver ProductGroupResolver
        {
            get
            {
                if(_productGroupResolver == null)
                {
                    _productGroupResolver = new ProductGroupResolver();
                }

                return _productGroupResolver;
            }
        }

        /// <summary>
        /// Has no setter or initializer, so it always reads 0.
        /// </summary>
        public int DisplayIndex
        {
            get;
        }

        public string DisplayName
        {
            get { return "CSV (Excel)"; }
        }

        public Geometry Icon
        {
            get
            {
                return _icon;
            }
        }

        public void Initialize()
        {
            // nothing
        }

        /// <summary>
        /// Returns IsCompleted when the file is written. When writing throws, it logs the exception
        /// and returns HasErrors with the exception message. When the dialog returns false or null,
        /// it returns IsCanceled.
        /// </summary>
        public ExportProductsResult Export()
        {
            var result = new ExportProductsResult();

            var dlg = new SaveFileDialog
            {
                FileName = "products",
                AddExtension = true,
                DefaultExt = "csv",
                Filter = "Comma separated files(*.csv)|*.csv|All files (*.*)|*.*"
            };

            // Show save file dialog box
            var saveResult = dlg.ShowDialog();

            // Process save file dialog box results
            if (saveResult == true)
            {
                try
                {
                    string fileName = dlg.FileName;
                    // Save document

                    CreateExportFile(fileName);

                    result.IsCompleted = true;

                    return result;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    result.HasErrors = true;
                    result.ErrorMessage = ex.Message;

                    return result;
                }
            }

            result.IsCanceled = true;

            return result;
        }

        private void CreateExportFile(string fileName)
        {
            // Sorting by the type's full name fixes the plugin order, so the extra columns come in
            // the same order in the header and in each row, and stay the same between runs.
            plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IProductsImportPlugin>().OrderBy(x => x.GetType().FullName).ToList();

            var headers = new List<string>(new string[] { "Name", "ProductGroup", "SKU", "Barcode", "MeasurementUnit", "Cost", "Markup", "Price", "TaxPercent", "IsTaxInclusivePrice",
                "IsPriceChangeAllowed", "IsUsingDefaultQuantity", "IsService", "IsEnabled", "Description"});

            // Each plugin's column names follow the fixed ones. The values that plugin's Export
            // returns below must match these names in count and order, or every later column
            // shifts.
            headers.AddRange(plugins.SelectMany(x => x.GetCSVHeaderDefinitions().Select(header => header.ColumnName)));

            var products = BrinevexContainer.Resolve<IProductService>().GetProducts();

            var sb = new StringBuilder();

            sb.AppendLine(string.Join(",", headers));

            foreach (var item in products)
            {
                // Entries follow the fixed header order one to one. Barcodes and taxes are
                // multi-valued and joined with "|" into one cell; a 20 percent tax and a fixed 1.5
                // tax give "20|1.5F". Line breaks in the description become a literal \n.
                // Environment.NewLine is replaced first, so a CR LF pair yields one marker instead
                // of leaving a stray CR.
                var row = new List<string>()
                {
                    ToValidString(item.Name),
                    ToValidString(ProductGroupResolver.GetPathById(item.Group?.Id)),
                    ToValidString(item.Code),
                    string.Join("|", item.Barcodes),
                    item.MeasurementUnit?.Name,
                    ToNumberString(item.Cost),
                    ToNumberString(item.Markup),
                    ToNumberString(item.Price),

                    string.Join("|", item.Taxes.Select(x => string.Format("{0}{1}", ToNumberString(x.Rate), x.IsFixed ? "F" : string.Empty))),
                    ToBooleanString(item.IsTaxInclusivePrice),
                    ToBooleanString(item.IsPriceChangeAllowed),
                    ToBooleanString(item.IsUsingDefaultQuantity),
                    ToBooleanString(item.IsService),
                    ToBooleanString(item.IsEnabled),
                    ToValidString(item.Description?.Replace(Environment.NewLine, @"\n").Replace("\n", @"\n")),
                };

                // Plugin values go after the fixed fields, in the same sorted plugin order used
                // for the header.
                row.AddRange(plugins.SelectMany(x => x.Export(item)));

                var rowLine = string.Join(",", row);

                sb.AppendLine(rowLine);

            }

            // The text is written in one call after all rows are built. Any exception here or
            // above reaches the catch in Export.
            File.WriteAllText(fileName, sb.ToString());
        }

        /// <summary>
        /// true is written as "1" and false as "0".
        /// </summary>
        private static string ToBooleanString(bool input)
        {
            if (input == false)
                return "0";

            return "1";
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal separator, so 12.5 is written as "12.5" and
        /// not "12,5", which would split into two columns.
        /// </summary>
        private static string ToNumberString(decimal input)
        {
            return input.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null is returned unchanged. Text with a comma is wrapped in double quotes. If it also
        /// contains a double quote, each one first becomes two single quotes, so a,"b" turns into
        /// "a,''b''". Text without a comma is returned as is, quotes included.
        /// </summary>
        private static string ToValidString(string input)
        {
            if (input == null)
                return input;

            if (input.IndexOf("\"") >= 0 && input.IndexOf(",") >= 0)
            {
                input = input.Replace("\"", "''");
            }

            if (input.IndexOf(",") < 0)
                return input;

            return "\"" + input + "\"";
        }
    }
}
