/*
 * Backs the stock history screen for one product. It holds the date range, warehouse and product,
 * lets the user change the range through a shared period-selection dialog, and loads matching
 * history rows on a background thread into a bindable collection. The view sets Product and calls
 * ShowHistory. Start and End raise change notifications, so bound date fields follow whatever the
 * dialog selects.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.ComponentModel;
using System.Linq;

namespace Brinevex.Pos.Stock.ViewModels
{
    public class StockHistoryViewModel : Brinevex.Pos.ViewModels.ViewModelBase
    {
        private RelayCommand _selectPeriod;

        private RangeObservableCollection<Core.Models.StockHistoryItem> _items;

        private Common.Views.IPeriodSelection _periodSelection;

        private DateTime _start;

        private DateTime _end;

        private Warehouse _warehouse;

        /// <summary>
        /// Resolved from the container on every access, including from inside the background work.
        /// </summary>
        private IStockService Service
        {
            get { return BrinevexContainer.Resolve<IStockService>(); }
        }

        public RelayCommand SelectPeriod
        {
            get
            {
                return _selectPeriod;
            }
            set
            {
                _selectPeriod = value;
            }
        }

        public StockHistoryViewModel()
        {
            // The default range runs from the first day of the current year up to today.
            this.Start = new DateTime(DateTime.Today.Year, 1, 1);
            this.End = DateTime.Today;

            // The command is created only at run time, so in the designer SelectPeriod stays null.
            if (!Brinevex.Pos.ViewModels.ViewModelBase.IsInDesignMode)
            {
                this.SelectPeriod = new RelayCommand(x =>
                {
                    OnSelectPeriod();
                });
            }
        }

        public IPeriodSelection PeriodSelection
        {
            get
            {
                if (null == _periodSelection)
                {
                    // Fetched from the container once and reused for later dialogs.
                    _periodSelection = BrinevexContainer.GetInstance<IPeriodSelection>();
                }

                return _periodSelection;
            }
        }

        public RangeObservableCollection<Core.Models.StockHistoryItem> Items
        {
            get
            {
                if (null == _items)
                {
                    // Created on first read, so bindings never receive null.
                    _items = new RangeObservableCollection<Core.Models.StockHistoryItem>();
                }
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        public Product Product { get; set; }

        public DateTime End
        {
            get { return _end; }
            set
            {
                _end = value;

                OnPropertyChanged("End");
            }
        }

        public DateTime Start
        {
            get { return _start; }
            set
            {
                _start = value;

                OnPropertyChanged("Start");
            }
        }

        public Warehouse Warehouse
        {
            get { return _warehouse; }
            set { _warehouse = value; }
        }

        private void OnSelectPeriod()
        {
            // The handler is attached only around the ShowDialog call and removed after it
            // returns. The dialog is first seeded with the current range.
            PeriodSelection.PeriodSelected += OnPeriodSelected;
            PeriodSelection.Start = this.Start;
            PeriodSelection.End = this.End;

            ShowDialog(PeriodSelection);

            PeriodSelection.PeriodSelected -= OnPeriodSelected;
        }

        private void OnPeriodSelected(object sender, SelectedPeriodEventArgs e)
        {
            Start = e.Start;
            End = e.End;
        }

        public void ShowHistory()
        {
            // Set before the worker starts and cleared only in the completion handler.
            IsBusy = true;

            using (BackgroundWorker backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.DoWork += (sender, e) =>
                {
                    // Prevent overlaping execution...
                    System.Threading.Thread.Sleep(200);

                    // Start.Date drops any time part, and End.Date.AddDays(1) moves the end to the
                    // next midnight, so every row of the last day is included.
                    e.Result = Service.GetStockHistory(Product, Warehouse, Start.Date, End.Date.AddDays(1)).ToList();
                };
                // BackgroundWorker raises this on the context that started it, which here is the
                // UI thread, so updating the bound collection is done there.
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    Items.Clear();
                    // The result is the List built in DoWork, read back through the as cast.
                    Items.AddRange(e.Result as System.Collections.Generic.IEnumerable<StockHistoryItem>);

                    IsBusy = false;
                };

                backgroundWorker.RunWorkerAsync();
            }
        }
    }
}
