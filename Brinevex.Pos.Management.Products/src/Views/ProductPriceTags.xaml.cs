/*
 * Price-tag printing screen that builds a FastReport from a layout template and the view model's
 * selected products, then shows it in a PrintPreview. After load, a short background delay lets
 * the loading indicator show; the report is then built and the preview is added hidden. The
 * report's FinishReport handler clears IsBusy and swaps the loading border for the preview.
 * GetReport reapplies every layout setting on each call, while data is registered only on the
 * first build or when a reset is requested. Refreshes save the layout to configuration and reload
 * the preview under a lock.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Print.Views;
using Brinevex.Wpf.Toolkit.Controls;
using FastReport;
using FastReport.Barcode;
using FastReport.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Report = FastReport.Report;

namespace Brinevex.Pos.Management.Products.Views
{
	public partial class ProductPriceTags : UserControl
	{
		/// <summary>
		/// Created only after the delayed first build; RefreshReport does nothing while it is null.
		/// </summary>
		private PrintPreview printPreview;

		public ProductPriceTags()
		{
			InitializeComponent();

			// In the designer no handlers or commands are attached, so no report or configuration
			// is touched.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				this.Loaded += OnLoaded;
				this.Unloaded += OnUnloaded;

				this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint));
                this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            }
		}

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            // The refresh command rebuilds the data set as well as the layout.
            RefreshReport(true);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (printPreview?.Report != null)
            {
                // Detaches the finished-report callback from the report so it no longer targets
                // this control.
                printPreview.Report.FinishReport -= OnFinishReport;
            }
        }

        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            printPreview.Report.Print();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            AddPreviewControl();
        }

        private void AddPreviewControl()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The slider is set from the saved layout before the first build because GetReport
                // reads the column count from it.
                this.sliderColumns.Value = viewModel.Layout.NumberOfColumns;

                // Small delay to enable loading animation and report initial loading to be visible.
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        // The half-second sleep runs off the UI thread. RunWorkerCompleted then
                        // runs on the dispatcher thread that started the worker, where building
                        // the report and adding controls is allowed.
                        System.Threading.Thread.Sleep(500);
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        var report = GetReport(false);

                        // Kept hidden until OnFinishReport shows it, so the loading border stays
                        // visible while the report prepares.
                        this.printPreview = new PrintPreview(report)
                        {
                            Visibility = Visibility.Hidden
                        };
                        Grid.SetColumn(this.printPreview, 2);
                        this.contentGrid.Children.Add(this.printPreview);
                    };
                    worker.RunWorkerAsync();
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Serializes the rebuild and reload done in RefreshReport.
        /// </summary>
        private object locker = new object();

        private Report GetReport(bool resetData)
        {
            var fileName = ReportFileHelper.GetLocalFileName("ProductsPriceTags", TranslationService.IsRightToLeft);
            Report report = printPreview?.Report;

            // On the first call the preview does not exist yet, so a new report is created and
            // loaded from the template. On a reset, the existing report object is reused and only
            // its data is replaced.
            if (report == null || resetData)
            {
                report = printPreview?.Report ?? new Report();

				// Clearing first stops a reset from leaving the previous data set registered
				// alongside the new one.
				report.Dictionary.ClearRegisteredData();

                report.RegisterData(CreateDataSet(), "ProductsDataSet");

				// The template file is loaded only for a new report, and its name depends on
				// whether the UI is right-to-left.
				if (printPreview?.Report == null)
				{
					report.Load(fileName);
				}

				// OnFinishReport clears the busy state once the report finishes preparing.
				report.FinishReport += OnFinishReport;
            }

            var html = report.FindObject("TextCode") as TextObject;
            if (html != null)
            {
                html.Visible = this.viewModel.Layout.PrintProductCode;
                // When hidden, the code text also gets zero width; when shown, it is half a
                // centimetre wide (Units.Centimeters times 0.5).
                html.Width = viewModel.Layout.PrintProductCode ? 1.0f * Units.Centimeters * 0.5f : 0;
            }

            var textPrice = report.FindObject("TextPrice") as TextObject;
            if (textPrice != null)
            {
                textPrice.Visible = this.viewModel.Layout.PrintPrice;

                if (textPrice.Visible)
                {
	                // Only the font size changes; the template's font family is kept.
	                textPrice.Font = new Font(textPrice.Font.FontFamily, viewModel.Layout.PriceFontSize);
                }
            }

            var textName = report.FindObject("TextName") as TextObject;
            if (textName != null)
            {
                textName.Visible = viewModel.Layout.PrintProductName;

                if (textName.Visible)
                {
					textName.Font = new Font(textName.Font.FontFamily, viewModel.Layout.ProductNameFontSize);
                }
            }
      
            var barcode = report.FindObject("Barcode1") as BarcodeObject;
            if (barcode != null)
            {
                barcode.Visible = viewModel.Layout.PrintBarcode;
                if (barcode.Visible)
                {
                    barcode.Barcode = viewModel.PrintBarcodeType;

                    // The barcode height is a millimetre value converted to report units.
                    barcode.Height = viewModel.Layout.BarcodeHeight * Units.Millimeters;
                }
            }

            // The casts take the template's first page as a ReportPage and its first band as the
            // data band that holds one label.
            var reportPage = (report.Pages[0] as ReportPage);
            reportPage.PaperWidth = viewModel.Layout.PageWidth;
            reportPage.PaperHeight = viewModel.Layout.PageHeight;

            reportPage.LeftMargin = viewModel.Layout.LeftMargin;
            reportPage.TopMargin = viewModel.Layout.TopMargin;
            reportPage.RightMargin = viewModel.Layout.RightMargin;
            reportPage.BottomMargin = viewModel.Layout.BottomMargin;

            // Roll paper always prints one column; otherwise the slider sets the count.
            reportPage.Columns.Count = this.viewModel.Layout.PrintOnRollPaper ? 1 : (int)(this.sliderColumns.Value);
            reportPage.Columns.Width = viewModel.Layout.LabelWidth;
            reportPage.Columns.Positions.Clear();

            var posX = 0f;
            // Each column starts one label width plus the spacing after the previous one. Example:
            // label width 50, spacing 5 and three columns give positions 0, 55 and 110.
            for (var i = 0; i < (int)this.sliderColumns.Value; i++)
            {
                reportPage.Columns.Positions.Add(posX);

                posX = posX + viewModel.Layout.LabelWidth + viewModel.Layout.ColumnSpacing;
            }

            // Roll paper also makes the page height unlimited, so labels continue down one long
            // page.
            reportPage.PrintOnRollPaper = reportPage.UnlimitedHeight = viewModel.Layout.PrintOnRollPaper;

            var dataBand = reportPage.Bands[0] as DataBand;
            dataBand.Columns.Count = 0;
            dataBand.Border.Lines = viewModel.Layout.PrintBorders ? FastReport.BorderLines.All : FastReport.BorderLines.None;
            // On roll paper a label spans the full page width; otherwise it spans one label width.
            // Both are millimetre values converted to report units.
            dataBand.Width = (viewModel.Layout.PrintOnRollPaper ? viewModel.Layout.PageWidth : viewModel.Layout.LabelWidth) * Units.Millimeters;
            dataBand.Height = viewModel.Layout.LabelHeight * Units.Millimeters;

            // An empty child band under the data band is reused, or created once, and its height
            // provides the vertical gap between label rows.
            var childBand = dataBand.ChildObjects.Cast<object>().FirstOrDefault(x => x is ChildBand) as ChildBand;
            if (childBand == null)
            {
                childBand = new ChildBand();

                dataBand.AddChild(childBand);
            }

            childBand.Height = viewModel.Layout.RowSpacing * Units.Millimeters;

            return report;
        }

        private void OnFinishReport(object sender, EventArgs e)
        {
            // The updates are queued to the dispatcher at ContextIdle, after pending layout and
            // render work.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                viewModel.IsBusy = false;
                this.printPreview.Visibility = Visibility.Visible;
                this.loadingBorder.Visibility = Visibility.Hidden;

            }), DispatcherPriority.ContextIdle);
        }

        private void RefreshReport(bool reset = false)
        {
			// A refresh is ignored while a previous build is still running; IsBusy is cleared when
			// the report finishes or the build fails.
			if (printPreview != null && !viewModel.IsBusy)
            {
	            viewModel.IsBusy = true;

                // The layout is saved to configuration before rebuilding, even if the rebuild then
                // fails.
                SaveConfig();

                lock (locker)
                {
                    try
                    {
                        this.printPreview.Reload(GetReport(reset));
                    }
                    catch (Exception ex)
                    {
                        viewModel.IsBusy = false;
                        // Exceptions from building or reloading are shown as an error notification
                        // instead of propagating.
                        viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
                    }
                }
            }
        }

        private void SaveConfig()
        {
            Brinevex.Pos.Core.Configuration<Config>.Instance.PriceTagsLayout = viewModel.Layout;
            Brinevex.Pos.Core.Configuration<Config>.Instance.Save();
        }

        private void OnUPCChecked(object sender, RoutedEventArgs e)
        {
            var barcode = printPreview.Report.FindObject("Barcode1") as BarcodeObject;
            if (barcode != null)
            {
                // UPC-A is printed with its digits and EAN-13 without them; RefreshReport then
                // rebuilds the preview without resetting the data.
                if (((ToggleSwitch)sender).IsChecked.Value)
                {
                    barcode.Barcode = new BarcodeUPC_A();
                    barcode.ShowText = true;
                }
                else
                {
                    barcode.Barcode = new BarcodeEAN13();
                    barcode.ShowText = false;
                }
                RefreshReport();
            }
        }

        private DataSet CreateDataSet()
		{
            // create the dataset
            DataSet ds = new DataSet();

            // create the products table
            DataTable products = new DataTable();
            products.TableName = "Product";
            ds.Tables.Add(products);

            // create the schema
            products.Columns.Add(new DataColumn("Id", typeof(object)));
            products.Columns.Add(new DataColumn("Name", typeof(string)));
            products.Columns.Add(new DataColumn("MeasurementUnit", typeof(string)));
            products.Columns.Add(new DataColumn("Code", typeof(string)));
            products.Columns.Add(new DataColumn("Barcode", typeof(string)));
            products.Columns.Add(new DataColumn("Price", typeof(decimal)));

            // Adds one row per product to print; the report reaches this table through the
            // registered name ProductsDataSet.
            foreach (var product in viewModel.PrintProducts)
            {
                var row = products.NewRow();

                row["Id"] = product.Id;
                row["Name"] = product.Name;
                row["MeasurementUnit"] = product.MeasurementUnit;
                row["Code"] = product.Code;
                row["Price"] = GetPrice(product);
                // Only the first barcode is printed, and a product with none gets no barcode
                // value.
                row["Barcode"] = product.Barcodes.FirstOrDefault()?.Value;

                products.Rows.Add(row);
            }

            return ds;
        }

        private decimal GetPrice(Product product)
        {
            // Prices follow the view model's tax mode. Example: when showing tax-inclusive prices,
            // a net product price has tax added; when showing net prices, a gross price has its
            // tax amount subtracted; a price already in the requested mode is used unchanged.
            if (this.viewModel.IsTaxInclusivePrice)
            {
                if (!product.IsTaxInclusivePrice)
                {
                    return TaxHandlerResolver.GetInstance().GetPriceAfterTax(product.Price, product.Taxes);
                }

                return product.Price;
            }
            else
            {
                if (product.IsTaxInclusivePrice)
                {
                    return product.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(product.Price, product.Taxes);
                }

                return product.Price;
            }
        }

        private void OnProductSelected(object sender, LiveSearchItemSelectedEventArgs e)
        {
            viewModel.AddProduct(e.Item as Product);
        }
    }
}
