/*
 * Drives a multi-step wizard that builds a new price list, or rewrites an existing one, by
 * applying a percentage increase or decrease and an optional rounding step to the prices of the
 * checked product groups. Run calls OnComplete, which on a background thread calls
 * CreatePriceList; that method pulls prices per group, passes each through CalculatePrice and
 * fixes markups, then OnComplete either saves a price list or updates product prices only.
 * PriceList must be set before Run, since Name, CreatePriceList and OnComplete all read it.
 * IsValid gates Run, while IsBusy and IsWizardComplete lock the commands during and after a run.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Management.ViewModels
{
    public class PriceListWizardViewModel : ProductGroupsProviderViewModelBase
    {
        /// <summary>
        /// Zero-based step of the wizard, written through CurrentIndex so bindings refresh.
        /// </summary>
        private int _currentIndex = 0;

        private PriceList _priceList;
        private decimal _percentageChange;
        private PriceListPriceChangeType _priceChangeOption;
        private Rounding _selectedRounding;
        private PriceRoundingType _roundingType;

        private string error;

        /// <summary>
        /// Set after a successful run; it disables Run, Next and Previous, which keeps the same
        /// change from being applied again.
        /// </summary>
        private bool isWizardComplete = false;

        private bool isChangingPricesToZeroConfirmed = false;

        private static readonly ILogger logger = LoggerFactory.GetLogger<PriceListWizardViewModel>();

        public RelayCommand Run { get; set; }

        public RelayCommand Next { get; set; }

        public RelayCommand Previous { get; set; }

        public RelayCommand SelectRounding { get; set; }

        /// <summary>
        /// Resolved from the container on every access rather than kept in a field.
        /// </summary>
        private IPriceListService Service
        {
            get => BrinevexContainer.Resolve<IPriceListService>();
        }

        /// <summary>
        /// Defaults to Edit, which keeps the current list's Id; Create builds a new list that also
        /// copies the current list's untouched items.
        /// </summary>
        public EditMode EditMode { get; set; } = EditMode.Edit;

        /// <summary>
        /// Outside design mode this wires Run, Next and Previous and checks the first product
        /// group; the rounding list is built in both modes.
        /// </summary>
        public PriceListWizardViewModel()
        {
            if (!IsInDesignMode)
            {
                Run = new RelayCommand((x) =>

                    {
                        OnComplete();
                    },
                    (x) => !IsBusy && IsValid && !IsWizardComplete
                );

                Next = new RelayCommand((x) =>

                    {
                        CurrentIndex++;
                    },
                    (x) => !IsBusy && !IsWizardComplete
                );

                Previous = new RelayCommand((x) =>

                        {
                            CurrentIndex--;
                        },
                        (x) => CurrentIndex > 0 && !IsBusy && !IsWizardComplete
                );

                // Select all product groups by default
                ProductGroups.First().IsChecked = true;
            }

            // The -1 entry is the no-rounding choice: CalculatePrice treats it as step 0 and
            // ShouldCalculatePrice ignores it because it is not positive. After OrderBy the list
            // runs -1, 0.001, 0.01, 0.05, 0.1, 0.25, 0.5, 1, 5, 10 and on up to 100000, so
            // SelectedRounding starts at the -1 entry.
            Roundings = new List<Rounding>(new Rounding[]
            {
                new Rounding(-1){
                    IsSelected = true
                },
                new Rounding(1),
                new Rounding(0.001m),
                new Rounding(5m),
                new Rounding(0.01m),
                new Rounding(10m),
                new Rounding(0.05m),
                new Rounding(100m),
                new Rounding(0.1m),
                new Rounding(1000m),
                new Rounding(0.25m),
                new Rounding(10000m),
                new Rounding(0.5m),
                new Rounding(100000m)
            })
            .OrderBy(x => x.Value)
            .ToList();

            SelectedRounding = Roundings.First();
        }

        /// <summary>
        /// IsBusy is set before the background work starts, so the commands disable at once; the
        /// finally block clears it whether the run succeeds or fails. A failure leaves
        /// IsWizardComplete false and shows the exception message, so Run can be used again.
        /// </summary>
        private void OnComplete()
        {
            this.IsBusy = true;

            SystemHelper.RunInBackground(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(500); // wait a bit for progress indicator

                    PriceList priceList = CreatePriceList();

                    if (EditMode == EditMode.Edit)
                    {
                        // Use same ID if in edit mode
                        priceList.Id = PriceList.Id;
                    }

                    // Name reads the current PriceList, so it must be taken here, while PriceList
                    // is still the list the user named and before it is replaced below.
                    priceList.Name = Name;

                    // In edit mode a list without an Id has no stored list to save, so only the
                    // changed products are written back.
                    if (EditMode == EditMode.Create || PriceList.Id != null)
                    {
                        Service.Save(priceList);
                    }
                    else
                    {
                        Service.UpdateProductPrices(priceList.Items.Select(x => x.Product));
                    }   

                    this.PriceList = priceList;

                    if (EditMode == EditMode.Edit)
                    {
                        // The Id was copied from the old list in edit mode, so the event names the
                        // list that was just saved.
                        EventAggregator.Instance.GetEvent<PriceListPriceChangedEvent>().Publish(new PriceListPriceChangedEventArgs(PriceList.Id));
                    }

                    IsWizardComplete = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;

                    logger.Error(ex);
                }
                finally
                {
                    this.IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Builds the result in memory without saving it; the items come from the service and are
        /// changed in place, along with their products' prices and markups. In create mode the
        /// current PriceList's items whose products were not recalculated are copied in as new
        /// rows.
        /// </summary>
        private PriceList CreatePriceList()
        {
            // Initialize a dictionary of modified products - to avoid duplicate or custom prices if not in edit mode
            Dictionary<object, object> modifiedProducts = new Dictionary<object, object>();

            var priceList = new PriceList()
            {
                Items = new List<PriceListItem>()
            };

            foreach (var group in GetCheckedGroups())
            {
                // If in edit mode get the actual list of prices (in other instances get updated prices used to calculate new prices)
                var prices = PriceList.Id == null ? Service.GetProductsPrices(group.Id) : Service.GetItems(PriceList.Id, group.Id);

                foreach (var item in prices)
                {
                    decimal priceValue = CalculatePrice(item);

                    // Writing to the product too matters when OnComplete calls
                    // UpdateProductPrices, which receives only the products.
                    item.Price = item.Product.Price = priceValue;

                    // if price is zero - set to zero as well
                    if (priceValue == 0)
                    {
                        item.Markup = item.Product.Markup = 0;
                    }
                    else if (ShouldCalculatePrice())
                    {
                        // if markup should be calculated - recalculate with new price
                        item.Markup = item.Product.Markup = item.Product.GetMarkupFromCostAndSalePrice();
                    }
                    else
                    {
                        // With no change and no rounding the stored item markup is kept and copied
                        // onto the product.
                        item.Product.Markup = item.Markup;
                    }

                    priceList.Items.Add(item);

                    // Dictionary.Add throws ArgumentException on a repeated key, so each product
                    // id may appear only once across all checked groups; only the keys are read
                    // later.
                    modifiedProducts.Add(item.Product.Id, null);
                }
            }

            if (EditMode == EditMode.Create)
            {
                // Add rest of the prices
                foreach(var item in PriceList.Items)
                {
                    if(!modifiedProducts.ContainsKey(item.Product.Id))
                    {
                        // Clone the price item, remove ID and add it to the price list
                        var clonedItem = item.Clone() as PriceListItem;
                        clonedItem.Id = null;

                        priceList.Items.Add(clonedItem);
                    }
                }
            }

            return priceList;
        }

        /// <summary>
        /// Scales the price by the change factor, then snaps it to a multiple of the rounding step.
        /// Example: 12.00 raised by 10% gives 13.20; with step 0.5 the remainder is 0.20, so
        /// LowerValue returns 13.00 and HigherValue returns 13.20 + 0.5 - 0.20 = 13.50. An exact
        /// multiple has remainder 0 and comes back unchanged under both types.
        /// </summary>
        private decimal CalculatePrice(PriceListItem item)
        {
            if (item.Price == 0 || !ShouldCalculatePrice())
            {
                // Ignore zero-price item + if rounding and price change should not be applied
                return item.Price;
            }

            // A decrease of 100 gives factor 0 and a price of 0, the case IsChangingPricesToZero
            // asks the user to confirm.
            decimal percentageValue = SelectedPriceChangeType == PriceListPriceChangeType.Increase ?
                (1 + PercentageChange / 100) : (1 - PercentageChange / 100);

            decimal roundingValue = SelectedRounding.Value == -1 ? 0 : SelectedRounding.Value;

            decimal basePrice = item.Price * percentageValue;

            // A step of 0 leaves basePrice unrounded and avoids a modulo by zero.
            decimal remainder = roundingValue > 0 ? basePrice % roundingValue : 0;

            return basePrice + (SelectedRoundingType == PriceRoundingType.HigherValue && remainder > 0 ? roundingValue : 0) - remainder;
        }

        /// <summary>
        /// True when the percentage is non-zero or a positive rounding step is chosen; otherwise
        /// prices and markups stay as stored.
        /// </summary>
        private bool ShouldCalculatePrice()
        {
            return PercentageChange != 0 || SelectedRounding.Value > 0;
        }

        public int NumberOfSteps { get; set; }

        public int CurrentIndex
        {
            get => _currentIndex;

            set
            {
                _currentIndex = value;
                this.IsBusy = false;

                // An empty property name tells bindings that every property changed, which
                // refreshes IsFirstStep, IsLastStep and anything else tied to the step.
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsFirstStep => CurrentIndex == 0;

        /// <summary>
        /// With NumberOfSteps 3, index 2 or higher is the last step; at the default of 0 every
        /// index counts as last.
        /// </summary>
        public bool IsLastStep => NumberOfSteps - 1 <= CurrentIndex;

        public List<Rounding> Roundings { get; set; }

        public PriceList PriceList
        {
            get => _priceList;
            set
            {
                _priceList = value;
                OnPropertyChanged(nameof(PriceList));
            }
        }

        /// <summary>
        /// Reads through to PriceList, so it is null until PriceList is set; the setter needs a
        /// non-null PriceList.
        /// </summary>
        public string Name
        {
            get => PriceList?.Name;

            set
            { 
                PriceList.Name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        public decimal PercentageChange { get => _percentageChange;

            set
            {
                _percentageChange = value;

                OnPropertyChanged(nameof(PercentageChange));
                // IsChangeValid depends on the percentage, so it is raised as well.
                OnPropertyChanged(nameof(IsChangeValid));
            }
        }

        /// <summary>
        /// Increase accepts any percentage; Decrease must lie between 0 and 100 inclusive, which
        /// keeps the factor from going below zero. Example: Decrease 120 is invalid.
        /// </summary>
        public bool IsChangeValid => SelectedPriceChangeType == PriceListPriceChangeType.Increase || (PercentageChange >= 0 && PercentageChange <= 100);

        public PriceListPriceChangeType SelectedPriceChangeType
        {
            get => _priceChangeOption;

            set
            {
                _priceChangeOption = value;

                OnPropertyChanged(nameof(PriceListPriceChangeType));
                OnPropertyChanged(nameof(IsChangeValid));
            }
        }

        public Rounding SelectedRounding
        {
            get => _selectedRounding;

            set
            {
                _selectedRounding = value;

                OnPropertyChanged(nameof(SelectedRounding));
            }
        }

        public PriceRoundingType SelectedRoundingType
        {
            get => _roundingType;

            set
            {
                _roundingType = value;

                OnPropertyChanged(nameof(SelectedRoundingType));
            }
        }

        /// <summary>
        /// Run stays disabled until a name is given, the change is valid and, for a 100% decrease,
        /// the user has confirmed.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Name) && IsChangeValid && (!IsChangingPricesToZero || IsChangingPricesToZeroConfirmed);

        public bool IsChangingPricesToZero => PercentageChange == 100 && SelectedPriceChangeType == PriceListPriceChangeType.Decrease;

        public bool IsChangingPricesToZeroConfirmed
        {
            get => isChangingPricesToZeroConfirmed;

            set
            {
                isChangingPricesToZeroConfirmed = value;

                this.OnPropertyChanged("IsChangingPricesToZeroConfirmed");
            }
        }

        public bool IsWizardComplete
        {
            get => isWizardComplete;

            set
            {
                isWizardComplete = value;

                this.OnPropertyChanged("IsWizardComplete");
            }
        }

        public string ErrorMessage
        {
            get => error;

            private set
            {
                error = value;

                this.OnPropertyChanged("ErrorMessage");
                // IsWizardComplete is raised too, so views re-read it whenever an error is set.
                this.OnPropertyChanged("IsWizardComplete");
            }
        }

        /// <summary>
        /// One rounding choice: a positive Value is the step CalculatePrice snaps to, and any other
        /// Value means no rounding and shows a translated label.
        /// </summary>
        public class Rounding
        {
            public Rounding(decimal value)
            {
                Value = value;

                // The format groups thousands and keeps up to three decimals, so 1000 shows as
                // 1,000 and 0.001 as 0.001 under a culture using those separators.
                DisplayName = Value > 0 ? Value.ToString("#,0.###") : TranslationService.GetTranslation("PriceLists.Wizard.Steps.Change.Rounding.RoundToNearest.None");
            }

            public decimal Value { get; }

            public string DisplayName { get; }

            /// <summary>
            /// Only the -1 entry sets this here; CalculatePrice reads SelectedRounding, not this
            /// flag.
            /// </summary>
            public bool IsSelected { get; set; }
        }
    }
}
