/*
 * Edits one document line (quantity, prices, totals, discount and taxes) by reading and writing
 * the wrapped item. Taxes are held twice: as view models in ItemTaxes for binding, and as Tax
 * objects in the item. A collection-changed handler keeps the two lists in step by index. Item
 * must be set before any editing setter runs, because those setters dereference it. OnSave rejects
 * repeated taxes and, on success, detaches the sync handler.
 */
using Brinevex.Pos.Common;
using Brinevex.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    public class DocumentItemViewModel : ValidatedViewModel
    {
        private DocumentItem _item;
        private List<Tax> _taxes;
        private List<DiscountTypeViewModel> _discountTypes;
        private DiscountTypeViewModel _discountType;
        public ObservableCollection<DocumentItemTaxViewModel> ItemTaxes { get; } = new ObservableCollection<DocumentItemTaxViewModel>();

        /// <summary>
        /// Yields a new wrapper for each DiscountType value in declaration order on every
        /// enumeration. DiscountTypes copies it once.
        /// </summary>
        private IEnumerable<DiscountTypeViewModel> DiscountTypeViewModelCollection
        {
            get
            {
                foreach (DiscountType v in Enum.GetValues(typeof(DiscountType)).Cast<DiscountType>())
                {
                    yield return new DiscountTypeViewModel(v);
                }
            }
        }

        public DocumentItemViewModel() : base()
        {

            if (!IsInDesignMode)
            {
                this.BindCommands();
            }
        }

        private void BindCommands()
        {
            // Adding is enabled only when at least one tax exists, so FirstOrDefault in OnAddTax
            // finds one. The remove command receives the chosen tax view model as its parameter.
            this.AddTax = new RelayCommand((x) => OnAddTax(), (x) => this.Taxes.Any());
            this.RemoveTax = new RelayCommand((x) => OnRemoveTax((DocumentItemTaxViewModel)x));
        }

        private void OnAddTax()
        {
            var tax = this.Taxes.FirstOrDefault();
            this.ItemTaxes.Add(new DocumentItemTaxViewModel(tax.Clone() as Tax));
        }

        private void OnRemoveTax(DocumentItemTaxViewModel tax)
        {
            this.ItemTaxes.Remove(tax);
        }

        /// <summary>
        /// Announces all four price figures together. Each is read from the item, so any change to
        /// an input may move them all.
        /// </summary>
        private void OnPriceChange()
        {
            this.OnPropertyChanged(nameof(Price));
            this.OnPropertyChanged(nameof(PriceBeforeTax));
            this.OnPropertyChanged(nameof(TotalBeforeTax));
            this.OnPropertyChanged(nameof(Total));
        }

        /// <summary>
        /// Mirrors ItemTaxes edits into Item.Taxes by position. This lines up because the Item
        /// setter filled ItemTaxes from Item.Taxes in the same order. Only the first item of an add
        /// or replace is copied. Moves and resets fall to the default case and leave Item.Taxes
        /// untouched.
        /// </summary>
        private void OnItemTaxesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.Item.Taxes.Add((e.NewItems[0] as DocumentItemTaxViewModel).Tax.Clone() as Tax);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.Item.Taxes.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    this.Item.Taxes[e.NewStartingIndex] = (e.NewItems[0] as DocumentItemTaxViewModel).Tax.Clone() as Tax;
                    break;
                default:
                    break;
            }

            OnPriceChange();
        }

        /// <summary>
        /// Turns a line total into a unit price by undoing the discount and dividing by quantity.
        /// For quantity 2 and total 90: a 10 percent discount gives 90 / 0.9 / 2 = 50, and a fixed
        /// discount of 10 gives (90 + 10) / 2 = 50.
        /// </summary>
        private decimal GetPriceFromTotal(decimal value)
        {
            if (this.Item.Discount.IsSet())
            {
                if (this.Item.Discount.IsFixedDiscount)
                {
                    return (value + this.Item.Discount.Value) / this.Item.Quantity;
                }

                return (value / ((1 - (this.Item.Discount.GetValue() / 100))) / this.Item.Quantity);
            }

            return value / this.Item.Quantity;
        }

        public DocumentItem Item
        {
            get => _item;
            set
            {
                _item = value;

                if (value != null)
                {
                    foreach (var tax in value.Taxes)
                    {
                        this.ItemTaxes.Add(new DocumentItemTaxViewModel(tax.Clone() as Tax));
                    }

                    // The handler is attached only after ItemTaxes is filled. Otherwise the
                    // initial adds would be copied back into Item.Taxes as duplicates.
                    this.ItemTaxes.CollectionChanged += OnItemTaxesCollectionChanged;
                }

                // An empty property name tells bindings that every property may have changed,
                // which refreshes the whole form for the new item.
                this.OnPropertyChanged(string.Empty);
            }
        }

        public RelayCommand AddTax { get; set; }

        public RelayCommand RemoveTax { get; set; }

        [Required]
        public virtual decimal? Quantity
        {
            get => this.Item?.Quantity;
            set
            {
                if (this.Item.Quantity != value.Value)
                {
                    this.Item.Quantity = value.Value;
                    this.OnPropertyChanged(nameof(Quantity));
                    OnPriceChange();
                }
            }
        }

        [Required]
        public decimal? Price
        {
            get => this.Item?.Price;
            set
            {
                this.Item.Price = value.Value;
                OnPriceChange();
            }
        }

        [Required]
        public decimal? PriceBeforeTax
        {
            get
            {
                return this.Item?.PriceBeforeTax;
            }
            set
            {
                // Converts the net price to a gross one using the taxes now in ItemTaxes. The
                // result is stored through Price, so the notifications fire there.
                this.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(value.Value, new TaxList(this.ItemTaxes.Select(x => x.Tax)));
            }
        }

        public decimal? DiscountValue
        {
            get => this.Item?.Discount.GetValue();
            set
            {
                if (value != this.Item.Discount.Value)
                {
                    this.Item.Discount.Value = value.Value;
                    this.OnPropertyChanged(nameof(Discount));

                    OnPriceChange();
                }
            }
        }

        public string SelectedDiscountSymbol
        {
            get
            {
                if (this.Item != null)
                {
                    // A fixed discount shows the currency symbol. Every other type, and no item at
                    // all, shows a percent sign.
                    return this.Item.Discount.DiscountType == Pos.Core.DiscountType.Fixed ? this.CurrencySymbol : "%";
                }

                return "%";
            }
        }

        public decimal? TotalBeforeTax
        {
            get => this.Item?.TotalBeforeTax;
            set
            {
                // With zero or negative quantity the unit price can't be derived. The entered
                // value is dropped, and the change notice makes the binding reread the item's own
                // figure.
                if (this.Item.Quantity > 0)
                {
                    if (this.Item.Discount.IsSet())
                    {
                        if (this.Item.Discount.IsFixedDiscount)
                        {
                            // Dividing the fixed discount by one plus the tax rate gives a
                            // before-tax amount. Quantity 2, net total 100, discount 12 and rate
                            // 0.2 give (100 + 12 / 1.2) / 2 = 55.
                            this.PriceBeforeTax = (value.Value + this.Item.Discount.Value / (1 + this.Item.Taxes.Rate)) / this.Item.Quantity;
                        }
                        else
                        {
                            this.PriceBeforeTax = (value.Value / ((1 - (this.Item.Discount.GetValue() / 100)))) / this.Item.Quantity;
                        }
                    }
                    else
                    {
                        this.PriceBeforeTax = value.Value / this.Item.Quantity;
                    }
                }
                else
                {
                    this.OnPropertyChanged(nameof(TotalBeforeTax));
                }
            }
        }

        public decimal? Total
        {
            get => this.Item?.Total;
            set
            {
                // Uses the same quantity guard as TotalBeforeTax. The derived unit price goes
                // through Price, so every figure refreshes.
                if (this.Item.Quantity > 0)
                {
                    this.Price = GetPriceFromTotal(value.Value);
                }
                else
                {
                    this.OnPropertyChanged(nameof(Total));
                }
            }
        }

        public List<Tax> Taxes
        {
            get
            {
                // Loaded from the product facade on first use and kept for the life of this view
                // model.
                if (_taxes == null)
                {
                    _taxes = Singleton<ProductFacade>.Instance.GetTaxes().ToList();
                }

                return _taxes;
            }
        }

        public List<DiscountTypeViewModel> DiscountTypes
        {
            get
            {
                // Built only once an item exists. At that moment the selection is set to the
                // item's current type, which writes the same type back and raises price
                // notifications.
                if (_discountTypes == null && this.Item != null)
                {
                    _discountTypes = new List<DiscountTypeViewModel>(DiscountTypeViewModelCollection);
                    SelectedDiscountType = _discountTypes.First(x => x.DiscountType == this.Item.Discount.DiscountType);
                }

                return _discountTypes;
            }
        }

        public DiscountTypeViewModel SelectedDiscountType
        {
            get => _discountType;
            set
            {
                _discountType = value;

                // After storing the type, the symbol and all prices refresh, because the same
                // discount value may now be read as an amount or as a percentage.
                this.Item.Discount.DiscountType = value.DiscountType;
                this.OnPropertyChanged(nameof(SelectedDiscountSymbol));
                OnPriceChange();
            }
        }

        public string DiscountApplyRuleText
        {
            // Without an item, the text falls back to the on-total rule.
            get => TranslationService.GetTranslation($"Invoices.Documents.List.Document.Items.Item.Discount.DiscountApplyRule.{this.Item?.Discount.DiscountApplyRule ?? DiscountApplyRule.OnTotal}");
        }

        public bool OnSave()
        {
            // Joins the taxes to themselves on Id and drops each entry's pairing with itself. What
            // remains is every tax that appears more than once.
            var duplicateTaxResult = (from tax in this.ItemTaxes
                                      join sameTax in this.ItemTaxes on tax.Tax.Id equals sameTax.Tax.Id
                                      select new { tax, sameTax })
                                     .Where(pair => pair.tax != pair.sameTax)
                                     .Select(pair => pair.tax);

            if (duplicateTaxResult.Any())
            {
                // The error message names the duplicate by looking it up in the full Taxes list by
                // Id.
                this.ShowNotification(string.Format(TranslationService.GetTranslation("Invoices.Documents.List.Document.Items.Item.Error.Taxes"), this.Taxes.First(x => x.Id.Equals(duplicateTaxResult.First().Tax.Id)).Name), NotificationMessageType.Error);

                return false;
            }

            // Detaching the handler ends syncing, so later changes to ItemTaxes no longer reach
            // Item.Taxes.
            this.ItemTaxes.CollectionChanged -= OnItemTaxesCollectionChanged;

            return true;
        }

        public class DocumentItemTaxViewModel
        {
            public DocumentItemTaxViewModel(Tax tax)
            {
                this.Tax = tax;
            }

            public Tax Tax { get; set; }

            public override string ToString()
            {
                return $"[{this.Tax.Id}] {this.Tax}";
            }
        }
    }
}
