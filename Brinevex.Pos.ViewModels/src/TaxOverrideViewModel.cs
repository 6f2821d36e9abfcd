/*
 * Lets the user change the taxes on the order lines selected for payment before paying. Setting
 * Order builds one row per selected line, each wrapping a clone. Selecting a row rebuilds the
 * Taxes checklist from the enabled taxes, and each checklist toggle adds or removes a tax on that
 * row, which re-prices the clone from its pre-tax base. The tax summary is cached, cleared after
 * each edit and rebuilt on the next read. Save pairs rows with the selected lines by position,
 * copies price, taxes and override flag back, then advances the workflow.
 */
using Brinevex.Common;
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    public class TaxOverrideViewModel : ViewModelBase
    {
        TaxOverrideItem _selectedItem;
        /// <summary>
        /// Checklist holding every enabled tax for the selected row; ResetTaxes rebuilds it.
        /// </summary>
        ObservableCollection<ItemTax> _itemTaxes = new ObservableCollection<ItemTax>();
        Order _order;
        /// <summary>
        /// Enabled taxes, loaded once in the constructor; the checklist is built from this list.
        /// </summary>
        List<Tax> taxes;
        /// <summary>
        /// Cache behind Summary; null means it must be recomputed.
        /// </summary>
        TaxSummary summary;
        /// <summary>
        /// Rows keep the order of the selected lines, because ResetTaxesFor and Save pair them by
        /// index.
        /// </summary>
        public ObservableCollection<TaxOverrideItem> Items { get; } = new ObservableCollection<TaxOverrideItem>();

        public RelayCommand SelectTax { get; set; }
        public RelayCommand ApplyToAll { get; set; }
        public RelayCommand ClearTaxes { get; set; }
        public RelayCommand RemoveAllTaxes { get; set; }
        public RelayCommand Reset { get; set; }
        public RelayCommand ResetAll{ get; set; }

        public TaxOverrideViewModel() : base()
        {
            // In design mode no taxes are loaded and every command stays null.
            if (!ViewModelBase.IsInDesignMode)
            {
                this.taxes = Singleton<Facade.ProductFacade>.Instance.GetTaxes().Where(x => x.IsEnabled == true).ToList();
                this.SelectTax = new RelayCommand(x => this.OnTaxChanged((ItemTax)x));
                this.ApplyToAll = new RelayCommand(x => this.OnApplyToAll());
                this.ClearTaxes = new RelayCommand(x => this.OnClearTaxes());
                this.RemoveAllTaxes = new RelayCommand(x => this.OnRemoveAllTaxes());
                // Reset is enabled only when a row is selected and flagged as changed.
                this.Reset = new RelayCommand(x => this.OnReset(), x => this.SelectedItem !=null && this.SelectedItem.HasChanges);
                this.ResetAll = new RelayCommand(x=> this.OnResetAll());
            }
        }


        /// <summary>
        /// Acts on the real order rather than the cloned rows, shows the notice only when the order
        /// reports that taxes were removed, and continues the workflow in either case.
        /// </summary>
        void OnRemoveAllTaxes()
        {
            if (this.Order.RemoveAllTaxes())
            {
                base.ShowNotification(TranslationService.GetTranslation("Payment.Details.Taxes.RemoveAll.Removed"), Core.NotificationMessageType.Info);
            }

            this.Continue();
        }

        void OnReset()
        {
            this.ResetTaxesFor(this.SelectedItem);
            this.Summary = null; 
        }

        /// <summary>
        /// An index loop is used because ResetTaxesFor replaces elements of Items, which would
        /// invalidate a foreach enumerator.
        /// </summary>
        void OnResetAll()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ResetTaxesFor(Items[i]);
            }

            base.ShowNotification(TranslationService.GetTranslation("Payment.Details.Taxes.ResetAll.Completed"), Core.NotificationMessageType.Info);

            this.Summary = null;
        }

        /// <summary>
        /// Builds a fresh row from the product's defaults and puts it at the same index; if the old
        /// row was selected, the new one is selected so the checklist is rebuilt.
        /// </summary>
        void ResetTaxesFor(TaxOverrideItem item)
        {
            OrderItem orderItem;
            // Works on a clone, so the order itself is untouched until Save copies values back.
            // Rows are clones of the lines selected for payment, in their order, so a row meets its
            // line by position (a line never stored has no Id).
            orderItem = this.Order.Where(x => x.IsSelectedForPayment).ElementAt(Items.IndexOf(item)).Clone() as OrderItem;

            orderItem.Taxes = orderItem.Product.Taxes.Clone() as Core.Models.TaxList;
            // Tax-inclusive products keep their list price, and so does a line never stored, whose
            // product comes from the sale screen's list with its taxes added; otherwise the default
            // taxes are added to the product price.
            orderItem.Price = orderItem.Product.IsTaxInclusivePrice || orderItem.IsNew ? orderItem.Product.Price : TaxHandlerResolver.GetInstance().GetPriceAfterTax(orderItem.Product.Price, orderItem.Product.Taxes);
            // With the flag false, the new row's HasChanges starts false.
            orderItem.IsTaxOverride = false;

            TaxOverrideItem newItem =  new TaxOverrideItem(orderItem);
            // Captured before the replacement below, after which the old row is no longer in
            // Items.
            bool isSelected = item == this.SelectedItem;

            Items[Items.IndexOf(item)] = newItem;
            if (isSelected)
            {
                this.SelectedItem = newItem;
            }
        }

        /// <summary>
        /// Emptying the row re-prices it to its pre-tax base; the checklist is then rebuilt so
        /// every box is unchecked.
        /// </summary>
        void OnClearTaxes()
        {
            this.SelectedItem.ClearTaxes();
            this.Summary = null;

            this.ResetTaxes();
        }

        /// <summary>
        /// Invoked by SelectTax with the checklist entry; a checked entry adds its tax and an
        /// unchecked one removes it, and removal needs the row to hold a tax with that Id.
        /// </summary>
        void OnTaxChanged(ItemTax input)
        {
            if (input.IsSelected)
            {
                this.SelectedItem.Add(input.Tax);
            }
            else
            {
                this.SelectedItem.Remove(input.Tax);
            }

            // Sets the field directly, so the change notification for all properties below covers
            // Summary.
            this.summary = null;

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// One entry per enabled tax, checked when the selected row holds a tax with the same Id;
        /// with no selection the checklist is left as is but the summary is still cleared.
        /// </summary>
        void ResetTaxes()
        {
            if (this.SelectedItem != null)
            {
                this.Taxes.Clear();
                taxes.ForEach(tax =>
                {
                    this.Taxes.Add(new ItemTax(tax, this.SelectedItem.Taxes.Any(x => x.Tax.Id.Equals(tax.Id))));
                });
            }

            this.Summary = null;
}

        /// <summary>
        /// Needs a selected row. Every other row gets the same tax set, and each is re-priced from
        /// its own pre-tax base.
        /// </summary>
        void OnApplyToAll()
        {
            foreach (var item in Items)
            {
                if (item != this.SelectedItem)
                {
                    item.Replace(this.SelectedItem.Taxes.Select(x=>x.Tax));
                }
            }

            this.Summary = null;
        }


        public Order Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;

                // Load selected items
                this.Items.Clear();
                if (value != null)
                {
                    // Only lines marked for payment get a row; the rest of the order is not shown.
                    foreach (var item in value.Where(x => x.IsSelectedForPayment))
                    {
                        this.Items.Add(new TaxOverrideItem(item.Clone() as OrderItem));
                    }
                }

                OnPropertyChanged("Order");
                OnPropertyChanged("Summary");
            }
        }

        public TaxOverrideItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;

                OnPropertyChanged("SelectedItem");

                // Runs after the notification, so the checklist and summary follow the new
                // selection.
                this.ResetTaxes();
            }
        }

        public ObservableCollection<ItemTax> Taxes
        {
            get
            {
                return _itemTaxes;
            }
            set
            {
                _itemTaxes = value;
                OnPropertyChanged("Taxes");
            }
        }


        public TaxSummary Summary
        {
            get
            {
                // Built only when the cache is empty and rows exist, from rows whose line is still
                // marked for payment; with no rows the field is returned as it stands.
                if(summary == null && Items.Any())
                    summary = TaxHandlerResolver.GetInstance().GetSummary(Order, Items.Where(x=>x.Item.IsSelectedForPayment).Select(x=>x.Item));

                return summary;
            }
            set
            {
                summary = value;
                OnPropertyChanged("Summary");
            }
        }


        /// <summary>
        /// The nth selected line takes the values of the nth row.
        /// </summary>
        public void Save()
        {
            // Update values
            int index = 0;
            foreach(var item in this.Order.Where(x=>x.IsSelectedForPayment))
            {
                // Each item selected for payment has its row at the same position.
                var target = this.Items[index++];

                // Lines whose taxes differ from the product defaults are marked as overridden.
                item.IsTaxOverride = target.HasChanges;
                item.Price = target.Item.Price;
                // Hands the row's own tax list to the order line.
                item.Taxes = target.Item.Taxes;
            }


            this.Continue();
        }

        /// <summary>
        /// Advances the current workflow task by choosing its transition; Save and OnRemoveAllTaxes
        /// both end here.
        /// </summary>
        public void Continue()
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition();
        }
        
        /// <summary>
        /// Pairs a tax with the checkbox state shown for it; the tax is fixed and the state can be
        /// changed.
        /// </summary>
        public class ItemTax
        {
            public ItemTax(Tax tax, bool isSelected)
            {
                this.Tax = tax;
                this.IsSelected = isSelected;
            }

            public Tax Tax { get; }
            public bool IsSelected { get; set; }

        }

        /// <summary>
        /// One editable row wrapping a cloned line. Its Taxes collection mirrors the line's tax
        /// list, and Add, Remove, Replace and ClearTaxes each end in UpdateTotal to keep the two in
        /// step.
        /// </summary>
        public class TaxOverrideItem : ViewModelBase
        {
            /// <summary>
            /// Fixed in the constructor, so repeated edits re-price from the same base instead of
            /// taxing an already taxed price.
            /// </summary>
            decimal priceBeforeTax;
            bool _hasChanges;

            public ObservableCollection<ItemTax> Taxes { get; set; } = new ObservableCollection<ItemTax>();

            public TaxOverrideItem(OrderItem item)
            {
                this.Item = item;

                item.Taxes.ForEach(tax =>
                {
                    this.Taxes.Add(new ItemTax(tax, true));
                });

                // The tax amount is subtracted from the current price; if a price of 10.80 has a
                // tax amount of 0.80, the base is 10.00 and every later re-pricing starts from
                // 10.00.
                priceBeforeTax = item.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(item.Price, item.Taxes);

                this.HasChanges = item.IsTaxOverride;
            }

            /// <summary>
            /// Copies the row's taxes into the line, re-prices the line from the base, notifies the
            /// display properties, then sets HasChanges by comparing the line's taxes with the
            /// product's defaults through Equals.
            /// </summary>
            void UpdateTotal()
            {
                this.Item.Taxes.Clear();
                foreach (ItemTax tax in this.Taxes)
                {
                    this.Item.Taxes.Add(tax.Tax);
                }

                this.Item.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(priceBeforeTax, new TaxList(this.Taxes.Select(x => x.Tax)));

                OnPropertyChanged("TaxesDisplay");
                OnPropertyChanged("Total");

                this.HasChanges = !this.Item.Taxes.Equals(this.Item.Product.Taxes);
            }

            public OrderItem Item { get; set; }

            public decimal Total
            {
                get
                {
                    return this.Item.TotalDisplay;
                }
            }

            public string TaxesDisplay
            {
                get
                {
                    return string.Join(", ", Taxes.Select(x => x.Tax.RateDisplay)).TrimToNull();
                }

            }

            public bool HasChanges
            {
                get
                {
                    return _hasChanges;
                }
                set
                {
                    _hasChanges = value;
                    OnPropertyChanged("HasChanges");
                }
            }

            internal void Add(Tax tax)
            {
                this.Taxes.Add(new ItemTax(tax, true));

                UpdateTotal();
            }

            internal void Remove(Tax tax)
            {
                // Matches by Id rather than by reference; First throws when no entry has that Id.
                this.Taxes.Remove(this.Taxes.First(x => x.Tax.Id.Equals(tax.Id)));

                UpdateTotal();
            }

            /// <summary>
            /// Takes the same Tax objects as the source row, each added as checked.
            /// </summary>
            internal void Replace(IEnumerable<Tax> taxes)
            {
                this.Taxes.Clear();

                foreach(var tax in taxes)
                {
                    this.Taxes.Add(new ItemTax(tax, true));
                }

                UpdateTotal();
            }

            internal void ClearTaxes()
            {
                // With no taxes left, UpdateTotal prices the line at its pre-tax base.
                this.Taxes.Clear();

                UpdateTotal();
            }
        }
    }
}
