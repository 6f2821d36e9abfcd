/*
 * Runs a background recalculation of moving-average cost prices for every product in a chosen
 * group or for a hand-picked list, from StartDate onward. OnRunCalculation starts a
 * BackgroundWorker that, per product, asks the manager for purchase document ids since StartDate,
 * loads each document once into a per-run cache, and sends a change request per document to the
 * manager. Progress travels through ReportProgress tagged with a private ProgressType, which the
 * ProgressChanged handler maps onto an overall bar and a per-product bar. A cancelOperation flag,
 * set by the cancel command or disposal, is checked between products and documents.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Brinevex.Pos.MovingAveragePrice.ViewModels
{
    public class RecalculateMovingAveragePriceViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<RecalculateMovingAveragePriceViewModel>();

        public RelayCommand RunCalculation { get; set; }
        public RelayCommand CancelCalculation { get; set; }
        public RelayCommand Acknowledge { get; set; }
        public RelayCommand EnableMovingAveragePrice { get; set; }

        /// <summary>
        /// Set true by CancelCalculation and OnDisposing and reset at the start of each run; the
        /// worker checks it before each product and each document, so a cancel takes effect only
        /// after the current Process call returns.
        /// </summary>
        private bool cancelOperation;

        /// <summary>
        /// Defaults to group mode, so a new view model reads products from SelectedGroup until
        /// ProductSelectionType changes.
        /// </summary>
        private ProductSelectionType productSelectionType = ProductSelectionType.GroupProducts;

        public ObservableCollection<Product> SelectedProducts { get; set; } = new ObservableCollection<Product>();

        private DateTime _startDate;

        /// <summary>
        /// One manager serves every run of this view model; in the shown code it is called only
        /// inside the worker's DoWork.
        /// </summary>
        private readonly MovingAveragePriceManager Manager = new MovingAveragePriceManager();

        public RecalculateMovingAveragePriceViewModel()
        {
            // Defaults the start to the first day of the current year; going through the setter
            // also refreshes Period.
            StartDate = new DateTime(DateTime.Now.Year, 1, 1);

            // A designer instance leaves every command null and never touches the container or the
            // documents configuration.
            if (!IsInDesignMode)
            {
                RunCalculation = new RelayCommand(x =>
                {
                    OnRunCalculation();
                });

                CancelCalculation = new RelayCommand(x =>
                {
                    cancelOperation = true;
                });

                Acknowledge = new RelayCommand(x => { IsComplete = false; });

                EnableMovingAveragePrice = new RelayCommand(x => OnEnableMovingAveragePrice());

                // Read once at construction; afterwards only EnableMovingAveragePrice updates this
                // local copy.
                IsMovingAveragePriceEnabled = BrinevexContainer.Resolve<IMovingAveragePriceService>().IsMovingAveragePriceEnabled;

                // When the documents configuration asks to update sale prices on cost change, the
                // default switches to SalePrice; otherwise it stays at the enum default, Markup.
                if (Pos.Core.Configuration<Management.Documents.Config>.Instance.UpdateSalePriceOnCostPriceChange)
                {
                    PriceChangeOption = MovingAveragePriceChangeOption.SalePrice;
                }
            }
        }

        private void OnEnableMovingAveragePrice()
        {
            // Writes the service flag first, then mirrors it locally so bindings see the change.
            BrinevexContainer.Resolve<IMovingAveragePriceService>().IsMovingAveragePriceEnabled = true;
            IsMovingAveragePriceEnabled = true;
        }

        private void OnRunCalculation()
        {
            // ShouldDisplayProgress also needs OverallProgressMax above zero, so the bars stay
            // hidden until the worker reports ResetAll.
            IsBusy = true;

            // Zeroing both maxima here hides any bars left from an earlier run before the new
            // worker reports.
            ProductProgressMax = ProductProgressValue = 0;
            OverallProgressMax = OverallProgressValue = 0;

            cancelOperation = false;

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;

                worker.DoWork += new DoWorkEventHandler((sender, e) =>
                {
                    // Per-run cache keyed by document id: when two products share one purchase
                    // document, GetDocument runs once and both Process calls receive the same
                    // Document instance.
                    var processedDocuments = new Dictionary<object, Document>();

                    IEnumerable<Product> products;

                    // Group mode materializes the query with ToList so Count and the loop do not
                    // query twice; every other selection type iterates SelectedProducts as it
                    // stands.
                    if (ProductSelectionType == ProductSelectionType.GroupProducts)
                    {
                        products = Singleton<ProductFacade>.Instance.GetProducts(SelectedGroup)
                            .ToList();
                    }
                    else
                    {
                        products = SelectedProducts;
                    }

                    int overallMax = products.Count();

                    // An empty selection returns before any progress report; with no error and no
                    // cancel, the completion handler still sets IsComplete and shows the
                    // completion dialog.
                    if (overallMax == 0)
                    {
                        return;
                    }

                    // The percentage argument carries the product count, not a percent: 40
                    // products set OverallProgressMax to 40.
                    worker.ReportProgress(overallMax, ProgressType.ResetAll);

                    foreach (var product in products)
                    {
                        if (cancelOperation)
                        {
                            break;
                        }

                        CurrentProduct = product;

                        var metaData = Manager.GetPurchaseIdsFor(product, StartDate);

                        // The number of purchase documents found since StartDate becomes the
                        // maximum of the per-product bar.
                        int productMax = metaData.Count;

                        worker.ReportProgress(productMax, ProgressType.ResetProduct);

                        foreach (var d in metaData)
                        {
                            if (cancelOperation)
                            {
                                break;
                            }

                            Document document;

                            if (!processedDocuments.TryGetValue(d, out document))
                            {
                                document = Singleton<DocumentFacade>.Instance.GetDocument(d);

                                processedDocuments[d] = document;
                            }

                            // Recalculation always asks for cost prices to be written into
                            // documents; PriceChangeOption is read at each request, so changing it
                            // mid-run affects later documents.
                            Manager.Process(new Models.MovingAveragePriceChangeRequest
                            {
                                Product = product,
                                Document = document,
                                UpdateCostPriceInDocuments = true,
                                PriceChangeOption = PriceChangeOption
                            });

                            // The handler ignores the value for Product and only increments
                            // ProductProgressValue by one.
                            worker.ReportProgress(0, ProgressType.Product);
                        }

                        // Runs after a cancelled inner loop too, so the product being cancelled
                        // still counts; the outer check then stops before the next product.
                        worker.ReportProgress(overallMax, ProgressType.Overall);
                    }

                    if (!cancelOperation)
                    {
                        // Only a run that was not cancelled waits 250 ms here, delaying the
                        // completion handler; a cancelled run completes at once.
                        System.Threading.Thread.Sleep(250);
                    }
                });

                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
                {
                    IsBusy = false;

                    // ShouldDisplayProgress depends on IsBusy, so it is raised here once IsBusy is
                    // cleared.
                    OnPropertyChanged(nameof(ShouldDisplayProgress));

                    // Three outcomes: success sets IsComplete and shows the dialog, an error is
                    // logged and shown as a notification, and a cancel without error shows
                    // nothing.
                    if (e.Error == null && !cancelOperation)
                    {
                        IsComplete = true;

                        ShowDialog(TranslationService.GetTranslation("MovingAveragePrice.Recalculate.Complete"), TranslationService.GetTranslation("MovingAveragePrice.Recalculate.Title"), DialogType.YesNo);
                    }
                    else
                    {
                        if (e.Error != null)
                        {
                            logger.Error(e.Error);

                            ShowNotification(e.Error.Message, NotificationMessageType.Error);
                        }
                    }
                });

                worker.ProgressChanged += new ProgressChangedEventHandler((sender, e) =>
                {
                    // Every ReportProgress call in this class passes a ProgressType as UserState,
                    // so the cast holds.
                    var progressType = (ProgressType)e.UserState;

                    switch (progressType)
                    {
                        case ProgressType.ResetAll:

                            // Zeroes both values and the product maximum, then takes the product
                            // count carried in ProgressPercentage as the overall maximum.
                            OverallProgressValue = ProductProgressValue = ProductProgressMax = 0;
                            OverallProgressMax = e.ProgressPercentage;
                            break;
                        case ProgressType.ResetProduct:

                            // The count of purchase documents for the new product becomes the
                            // maximum, and its bar restarts from zero.
                            ProductProgressMax = e.ProgressPercentage;
                            ProductProgressValue = 0;
                            break;
                        case ProgressType.Product:
                            // Goes through the property setter, so each step raises
                            // PropertyChanged for the bound bar.
                            ProductProgressValue++;
                            break;
                        case ProgressType.Overall:
                            OverallProgressValue++;
                            break;
                        default:
                            break;
                    }
                });

                worker.RunWorkerAsync();
            }
        }

        protected override void OnDisposing()
        {
            // Signals a running worker to stop at its next check before the base disposal runs.
            cancelOperation = true;

            base.OnDisposing();
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;

                OnPropertyChanged(nameof(StartDate));

                // Period is built from StartDate, so its binding must refresh too.
                OnPropertyChanged(nameof(Period));
            }
        }

        /// <summary>
        /// The stock dates recalculated: from the start date to today.
        /// </summary>
        public string Period => StartDate.ToShortDateString() + " - " + DateTime.Today.ToShortDateString();

        private int _overallProgressValue;

        public int OverallProgressValue
        {
            get { return _overallProgressValue; }
            set
            {
                _overallProgressValue = value;

                OnPropertyChanged(nameof(OverallProgressValue));
            }
        }

        private int _overallProgressMax;

        public int OverallProgressMax
        {
            get { return _overallProgressMax; }
            set
            {
                // Raises only on a real change, and also raises ShouldDisplayProgress because that
                // flag depends on the maximum.
                if (_overallProgressMax != value)
                {
                    _overallProgressMax = value;

                    OnPropertyChanged(nameof(OverallProgressMax));
                    OnPropertyChanged(nameof(ShouldDisplayProgress));
                }
            }
        }

        private int _productProgressMax;
        private int _productProgressValue;



        public int ProductProgressValue
        {
            get { return _productProgressValue; }
            set
            {
                _productProgressValue = value;

                OnPropertyChanged(nameof(ProductProgressValue));
            }
        }

        public int ProductProgressMax
        {
            get { return _productProgressMax; }
            set
            {
                if (_productProgressMax != value)
                {
                    _productProgressMax = value;
                    OnPropertyChanged(nameof(ProductProgressMax));
                }
            }
        }

        public bool ShouldDisplayProgress
        {
            get
            {
                // True only during a run that has reported ResetAll with at least one product.
                return IsBusy && OverallProgressMax > 0;
            }
        }

        public bool IsUsingProductGroups
        {
            get
            {
                return ProductSelectionType == ProductSelectionType.GroupProducts;
            }
        }

        public bool IsUsingProducts
        {
            get
            {
                // True only for All, while DoWork uses SelectedProducts for every selection type
                // other than GroupProducts.
                return ProductSelectionType == ProductSelectionType.All;
            }
        }

        /// <summary>
        /// Plain property without change notification; the worker reads it when the run starts in
        /// group mode.
        /// </summary>
        public ProductGroup SelectedGroup { get; set; }

        /// <summary>
        /// Raising both derived flags keeps the group and product pickers in step with the selected
        /// mode.
        /// </summary>
        public ProductSelectionType ProductSelectionType
        {
            get => productSelectionType;
            set
            {
                productSelectionType = value;

                OnPropertyChanged(nameof(ProductSelectionType));
                OnPropertyChanged(nameof(IsUsingProductGroups));
                OnPropertyChanged(nameof(IsUsingProducts));

            }
        }

        private Product _currentProduct;

        public Product CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                _currentProduct = value;

                OnPropertyChanged(nameof(CurrentProduct));
            }
        }

        private bool _isComplete;

        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                _isComplete = value;

                OnPropertyChanged(nameof(IsComplete));
            }
        }

        private bool _isMovingAveragePriceEnabled;

        public bool IsMovingAveragePriceEnabled
        {
            get { return _isMovingAveragePriceEnabled; }
            set
            {
                _isMovingAveragePriceEnabled = value;

                OnPropertyChanged(nameof(IsMovingAveragePriceEnabled));
            }
        }

        public MovingAveragePriceChangeOption PriceChangeOption { get; set; }

        /// <summary>
        /// Tags the UserState of each ReportProgress call so the handler knows whether
        /// ProgressPercentage is a new maximum or should be ignored.
        /// </summary>
        private enum ProgressType
        {
            ResetAll,
            ResetProduct,
            Product,
            Overall
        }
    }
}
