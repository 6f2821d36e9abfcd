/*
 * Backs the promotion editor. It wraps a Promotion and exposes its fields for binding, keeping
 * item rows as PromotionItemViewModel wrappers and the weekday choice as an AllDays flag plus a
 * SelectedDaysOfWeek mask. Name, dates, enabled flag and times are written straight into the
 * Promotion. Item and day edits stay in the view model until Save copies them back, rejects rows
 * with errors, persists the promotion through ILoyaltyService and publishes PromotionChangedEvent
 * so that caches such as PromotionService reload.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionViewModel : Brinevex.Pos.Management.Products.ViewModels.ProductItemsProviderViewModelBase
    {
        /// <summary>
        /// Used only to record failures in Save.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        Brinevex.Pos.Loyalty.Models.Promotion _promotion;

        ObservableCollection<PromotionItemViewModel> _items;
        /// <summary>
        /// Static, so the hour and minute choices are built once and shared by every instance.
        /// </summary>
        static List<int> _hours;
        static List<int> _minutes;

        private IEnumerable<int> HoursCollection
        {
            get
            {
                for (int i = 0; i < 24; i++)
                {
                    yield return i;
                }
            }
        }
        private IEnumerable<int> MinutesCollection
        {

            get
            {
                for (int i = 0; i < 60; i++)
                {
                    yield return i;
                }
            }
        }

        public RelayCommand RemovePromotionItem { get; set; }
        public RelayCommand AddItem { get; set; }
        public RelayCommand ApplyToAll { get; set; }

        PromotionDayOfWeek _selectedDaysOfWeek;

        #region .ctors

        /// <summary>
        /// Commands are bound only outside the designer.
        /// </summary>
        public PromotionViewModel()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                BindCommands();
            }
        }
        public PromotionViewModel(Brinevex.Pos.Loyalty.Models.Promotion promotion)
        {
            // Goes through the property setter so that the day and item state is derived from the
            // given promotion.
            Promotion = promotion;
        }

        #endregion

        #region Properties

        public Brinevex.Pos.Loyalty.Models.Promotion Promotion
        {
            get
            {
                // Reading before any promotion is assigned creates an empty one, so the wrapper
                // properties never see null.
                if (_promotion == null)
                {
                    _promotion = new Brinevex.Pos.Loyalty.Models.Promotion();
                }
                return _promotion;
            }
            set
            {
                // Reassigning the same instance does nothing; assigning null leaves the item rows
                // as they were, and the next read then creates a fresh promotion.
                if (_promotion != value)
                {
                    _promotion = value;

                    if (value != null)
                    {
                        // AllDays must be set before SelectedDaysOfWeek: setting it to false
                        // clears every bit of the selection, which would wipe the mask if it were
                        // done afterwards.
                        AllDays = value.DaysOfWeek == PromotionDayOfWeek.All;

                        SelectedDaysOfWeek = value.DaysOfWeek;

                        /*
                         * We need this, because most bindings will fail since we change the instance in the gride context
                         */

                        Items = new ObservableCollection<PromotionItemViewModel>(value.Items.Select(x => new PromotionItemViewModel(x)));

                        // An empty property name signals that every bound property may have
                        // changed.
                        OnPropertyChanged(string.Empty);
                    }
                }
            }
        }
        public DateTime? StartDate
        {
            get
            {
                return Promotion.StartDate;
            }
            set
            {
                Promotion.StartDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }
        public DateTime? EndDate
        {
            get
            {
                return Promotion.EndDate;
            }
            set
            {
                Promotion.EndDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public string Name
        {
            get
            {
                return Promotion.Name;
            }
            set
            {
                Promotion.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public bool IsEnabled
        {
            get
            {
                return Promotion.IsEnabled;
            }
            set
            {
                Promotion.IsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public ObservableCollection<PromotionItemViewModel> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<PromotionItemViewModel>(Promotion.Items.Select(x => new PromotionItemViewModel(x)));
                }
                return _items;
            }
            set
            {
                _items = value;

                /* Translate default - root group */
                if (_items != null)
                {
                    // Only the first group row whose item Uid is a boxed 0 is renamed, and the new
                    // name is written onto the PosItem itself.
                    var groupItem = _items.FirstOrDefault(x => x.Item.Target == DiscountTarget.Group && x.Item.Item.Uid.Equals(0));

                    if (groupItem != null)
                    {
                        groupItem.Item.Item.Name = TranslationService.GetTranslation("Management.Products.Groups.Root");
                    }
                }

                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Offers 0 to 23 for the hour pickers, while Minutes offers 0 to 59.
        /// </summary>
        public List<int> Hours
        {
            get
            {
                if (_hours == null)
                {
                    _hours = new List<int>(HoursCollection);
                }
                return _hours;
            }
        }
        public List<int> Minutes
        {
            get
            {
                if (_minutes == null)
                {
                    _minutes = new List<int>(MinutesCollection);
                }
                return _minutes;
            }
        }

        public int PromotionStartHour
        {
            get
            {
                return Promotion.StartTime.Hour;
            }
            set
            {
                // Rebuilds StartTime from its own date plus the new hour and the current minute,
                // so 09:30 with hour 14 becomes 14:30; no change notification is raised.
                Promotion.StartTime = Promotion.StartTime.Date.AddHours(value).AddMinutes(PromotionStartMinute);
            }
        }
        public int PromotionStartMinute
        {
            get
            {
                return Promotion.StartTime.Minute;
            }
            set
            {
                Promotion.StartTime = Promotion.StartTime.Date.AddHours(PromotionStartHour).AddMinutes(value);
            }
        }

        public int PromotionEndHour
        {
            get
            {
                return Promotion.EndTime.Hour;
            }
            set
            {
                // Uses the same scheme as the start time, applied to EndTime.
                Promotion.EndTime = Promotion.EndTime.Date.AddHours(value).AddMinutes(PromotionEndMinute);
            }
        }
        public int PromotionEndMinute
        {
            get
            {
                return Promotion.EndTime.Minute;
            }
            set
            {
                Promotion.EndTime = Promotion.EndTime.Date.AddHours(PromotionEndHour).AddMinutes(value);
            }
        }

        public IEnumerable<object> DaysOfWeekList
        {
            get
            {
                foreach (PromotionDayOfWeek day in Enum.GetValues(typeof(PromotionDayOfWeek)).Cast<PromotionDayOfWeek>())
                {
                    if (day != PromotionDayOfWeek.All)
                    {
                        // Yields one anonymous row per weekday and skips All. Rows read the stored
                        // Promotion.DaysOfWeek rather than SelectedDaysOfWeek, and when that is
                        // All every row is unchecked because AllDays covers that case. Day is a
                        // translation looked up by a key built from the enum name.
                        yield return new
                        {
                            Checked = Promotion.DaysOfWeek != PromotionDayOfWeek.All ? Promotion.DaysOfWeek.HasFlag(day) : false,
                            Day = TranslationService.GetTranslation(string.Format("Loyalty.Promotions.Promotion.DaysOfWeek.{0}", day.ToString())),
                            Value = day
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Starts true to match the All mask of a new promotion.
        /// </summary>
        bool _allDays = true;
        public bool AllDays
        {
            get
            {
                return _allDays;
            }
            set
            {
                _allDays = value;

                OnPropertyChanged(nameof(AllDays));

                // Removing All clears all seven bits, so Monday|Friday (17) becomes 0 and the days
                // must be picked again.
                if (!value)
                {
                    RemoveDayOfWeek(PromotionDayOfWeek.All);
                }
            }
        }
        public PromotionDayOfWeek SelectedDaysOfWeek
        {
            get
            {
                return _selectedDaysOfWeek;
            }
            set
            {
                // Raises no change notification; the value feeds Save and the day add and remove
                // helpers.
                _selectedDaysOfWeek = value;
            }
        }

        #endregion

        #region Methods

        void BindCommands()
        {
            // Command parameters are cast directly, so a parameter of another type throws
            // InvalidCastException when the command runs.
            this.AddItem = new RelayCommand(x => OnAddItem((PosItem)x));
            this.RemovePromotionItem = new RelayCommand(x => OnRemoveItem((PromotionItemViewModel)x));
            this.ApplyToAll = new RelayCommand(x => OnApplyToAll((PromotionItemViewModel)x));
        }

        private void OnApplyToAll(PromotionItemViewModel item)
        {
            // Every other row that allows a condition becomes conditional and gets its own clone
            // of the source condition, so later edits do not leak between rows.
            foreach (var pi in Items.Where(x => x != item && x.IsConditionalPromotionAllowed))
            {
                pi.IsConditional = true;

                pi.Condition = item.Item.Condition.Clone() as PromotionItem.PromotionCondition;
            }

            ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Item.Condition.CopyToAll.Completed"), NotificationMessageType.Info);
        }

        private void OnRemoveItem(PromotionItemViewModel item)
        {
            // Only the wrapper list changes; the promotion's items are replaced from this list on
            // Save.
            Items.Remove(item);
        }

        private void OnAddItem(PosItem item)
        {
            // Duplicates are found by PosItem equality and reported rather than added.
            if (Items.Any(x => x.Item.Item.Equals(item)))
            {
                ShowNotification(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Item.Errors.Existing"), item.Name), NotificationMessageType.Error);
                return;
            }

            // The new row copies the price type, value, conditional flag and a cloned condition
            // from the last row, so consecutive additions keep their settings; the first row gets
            // a zero discount with no condition.
            var existing = Items.LastOrDefault();

            // A ProductGroup becomes a group target and any other item a product target.
            var itemModel = new PromotionItem()
            {
                PriceType = existing?.PriceType ?? PromotionPriceType.Discount,
                Value = existing?.Value ?? decimal.Zero,
                Item = item,
                IsConditional = existing?.IsConditional ?? false,
                Condition = existing?.Item.Condition.Clone() as PromotionItem.PromotionCondition ?? new PromotionItem.PromotionCondition(),
                Target = item is ProductGroup ? DiscountTarget.Group : DiscountTarget.Product
            };

            Items.Add(new PromotionItemViewModel(itemModel));
        }

        internal void RemoveDayOfWeek(PromotionDayOfWeek day)
        {
            // Clears the given bits: Monday|Wednesday (5) minus Monday leaves Wednesday (4).
            SelectedDaysOfWeek = (PromotionDayOfWeek)(SelectedDaysOfWeek & ~day);
        }
        internal void AddDayOfWeek(PromotionDayOfWeek day)
        {
            SelectedDaysOfWeek |= day;
        }

        internal void Save()
        {
            // Nothing is written to the promotion while any row reports errors.
            if (Items.Any(x => x.HasErrors))
            {
                ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.InvalidItems"), NotificationMessageType.Error);
                return;
            }

            // With AllDays off, the selected mask is saved as it is, which may contain no days at
            // all.
            Promotion.DaysOfWeek = this.AllDays ? PromotionDayOfWeek.All : SelectedDaysOfWeek;
            // Item rows are copied back here, so removals and additions take effect only now.
            Promotion.Items = Items.Select(x => x.Item).ToList();

            // Captured before the service call; on failure a new promotion's Uid is reset to null
            // so that a retry is still treated as new.
            bool isNew = Promotion.Uid == null;

            try
            {
                BrinevexContainer.Resolve<ILoyaltyService>().Save(Promotion);

                // Publishing makes PromotionService drop its cached promotions, so order items are
                // matched against the saved version.
                EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Publish(new PromotionChangedPayload()
                {
                    IsNew = isNew,
                    Promotion = Promotion
                });

                ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Saved"), NotificationMessageType.None);
            }
            catch (Exception ex)
            {
                if (isNew)
                {
                    Promotion.Uid = null;
                }

                logger.Error(ex);
                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        #endregion
    }
}
