/*
 * Lets a user edit one loyalty promotion in a WPF view by wrapping a Promotion model. Name, dates,
 * enabled flag and start and end times write straight through to that model. Items and the day
 * selection are kept in Items, AllDays and SelectedDaysOfWeek, and reach the model only when Save
 * copies them back. Save checks the items for errors, persists the model through the loyalty
 * service taken from the container, publishes a PromotionChangedEvent and shows a notification.
 * Commands for adding, removing and copying conditions between items are created by the
 * parameterless constructor, except in design mode.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Modularity.Infrastructure.Events.EventArgs;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Operations;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Management.Customers.Events;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.Presentation.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionViewModel : ProductItemsProviderViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing model. The Promotion getter creates an empty one on first read, so the wrapper
        /// properties never dereference null.
        /// </summary>
        Promotion _promotion;
        /// <summary>
        /// Working copy of the items. Adding and removing change only this list until Save writes
        /// it back to Promotion.Items.
        /// </summary>
        ObservableCollection<PromotionItemViewModel> _items;

        /// <summary>
        /// Static, so the hour and minute lists are built once and shared by every instance.
        /// </summary>
        static List<int> _hours;
        static List<int> _minutes;

        /// <summary>
        /// Bitmask of the chosen days, edited through AddDayOfWeek and RemoveDayOfWeek. Save uses
        /// it only when AllDays is false.
        /// </summary>
        PromotionDayOfWeek _selectedDaysOfWeek;

        #endregion

        #region Properties

        /// <summary>
        /// Yields 0 to 23, the 24 entries of Hours. MinutesCollection gives the 60 entries 0 to 59
        /// the same way.
        /// </summary>
        private IEnumerable<int> HoursCollection
        {
            get
            {
                for (int i = 0; i <= 23; i++)
                {
                    yield return i;
                }
            }
        }

        private IEnumerable<int> MinutesCollection
        {
            get
            {
                for (int i = 0; i <= 59; i++)
                {
                    yield return i;
                }
            }
        }

        public RelayCommand RemovePromotionItem { get; set; }
        public RelayCommand AddItem { get; set; }
        public RelayCommand ApplyToAll { get; set; }

        #endregion


        /// <summary>
        /// Starts true, so a promotion created here applies to every day until the user unticks it.
        /// </summary>
        private bool _allDays = true;

        public PromotionViewModel()
        {
            if (!IsInDesignMode)
            {
                BindCommands();
            }
        }

        public PromotionViewModel(Promotion promotion)
        {
            Promotion = promotion;
        }


        public Promotion Promotion
        {
            get
            {
                if (_promotion == null)
                {
                    _promotion = new Promotion();
                }

                return _promotion;
            }
            set
            {
                // A null value is stored but skips the refresh. The next read of Promotion then
                // replaces it with a new empty model.
                if (_promotion != value)
                {
                    _promotion = value;

                    if (value != null)
                    {
                        AllDays = value.DaysOfWeek == PromotionDayOfWeek.All;
                        // Assigned after AllDays because the AllDays setter, when given false,
                        // clears the All bits from SelectedDaysOfWeek. This line then overwrites
                        // that result with the loaded days.
                        SelectedDaysOfWeek = value.DaysOfWeek;
                        Items = new ObservableCollection<PromotionItemViewModel>(value.Items.Select(x => new PromotionItemViewModel(x)));

                        // An empty property name tells bindings that every property changed, so
                        // all wrappers re-read the new model.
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
                    _items = new ObservableCollection<PromotionItemViewModel>(Promotion.Items.Select(x => new PromotionItemViewModel(x)).ToList());
                }

                return _items;
            }
            set
            {
                _items = value;

                if (_items != null)
                {
                    // The group item whose Id equals 0 is the root group. Its display name is
                    // replaced with the translated root label.
                    var rootItem = _items.FirstOrDefault(x => x.Item.Target == DiscountTarget.Group && x.Item.Item.Id.Equals(0));

                    if (rootItem != null)
                    {
                        rootItem.Item.Item.Name = TranslationService.GetTranslation("Management.Products.Groups.Root");
                    }
                }

                OnPropertyChanged(nameof(Items));
            }
        }

        public int PromotionStartHour
        {
            get { return Promotion.StartTime.Hour; }
            // Rebuilds the time from its date plus the new hour and the current minute. For
            // example, 14:30 set to hour 9 becomes 09:30 on the same date. The other three setters
            // work the same way.
            set { Promotion.StartTime = Promotion.StartTime.Date.AddHours(value).AddMinutes(PromotionStartMinute); }
        }

        public int PromotionStartMinute
        {
            get { return Promotion.StartTime.Minute; }
            set { Promotion.StartTime = Promotion.StartTime.Date.AddHours(PromotionStartHour).AddMinutes(value); }
        }

        public int PromotionEndHour
        {
            get { return Promotion.EndTime.Hour; }
            set { Promotion.EndTime = Promotion.EndTime.Date.AddHours(value).AddMinutes(PromotionEndMinute); }
        }

        public int PromotionEndMinute
        {
            get { return Promotion.EndTime.Minute; }
            set { Promotion.EndTime = Promotion.EndTime.Date.AddHours(PromotionEndHour).AddMinutes(value); }
        }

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

        public IEnumerable<object> DaysOfWeekList
        {
            get
            {
                // Returns one entry per enum value except All. Value is true only for days flagged
                // in the model, and it is false for every day while the model holds All. Value2
                // carries the enum value itself.
                foreach (PromotionDayOfWeek day in Enum.GetValues(typeof(PromotionDayOfWeek)).Cast<PromotionDayOfWeek>())
                {
                    if (day == PromotionDayOfWeek.All)
                        continue;

                    yield return new
                    {
                        Value = Promotion.DaysOfWeek != PromotionDayOfWeek.All ? Promotion.DaysOfWeek.HasFlag(day) : false,
                        Name = TranslationService.GetTranslation($"Loyalty.Promotions.Promotion.DaysOfWeek.{day.ToString()}"),
                        Value2 = day
                    };
                }
            }
        }


        public bool AllDays
        {
            get
            {
                return _allDays;
            }
            set
            {
                _allDays = value;

                OnPropertyChanged(nameof(this.AllDays));

                // Unticking all days strips the All bits from SelectedDaysOfWeek, so Save does not
                // write them back along with the chosen days.
                if (value == false)
                {
                    RemoveDayOfWeek(PromotionDayOfWeek.All);
                }
            }
        }

        public PromotionDayOfWeek SelectedDaysOfWeek
        {
            get { return _selectedDaysOfWeek; }
            set { _selectedDaysOfWeek = value; }
        }

        #region Methods

        private void BindCommands()
        {
            // Command parameters are cast directly, so a parameter of any other type throws
            // InvalidCastException.
            AddItem = new RelayCommand((x) => OnAddItem((PosItem)x));
            RemovePromotionItem = new RelayCommand((x) => OnRemoveItem((PromotionItemViewModel)x));

            ApplyToAll = new RelayCommand((x) => OnApplyToAll((PromotionItemViewModel)x));
        }

        private void OnApplyToAll(PromotionItemViewModel item)
        {
            // Skips the source item and any item that does not allow conditional promotions. Each
            // target gets its own clone of the source condition, so later edits to one condition
            // leave the others unchanged.
            foreach (var itm in Items.Where(x => x != item && x.IsConditionalPromotionAllowed))
            {
                itm.IsConditional = true;
                itm.Condition = item.Item.Condition.Clone() as PromotionItem.PromotionCondition;
            }

            ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Item.Condition.CopyToAll.Completed"));
        }

        private void OnRemoveItem(PromotionItemViewModel item)
        {
            // Only the working list changes here. The model's items are replaced at Save.
            Items.Remove(item);
        }


        private void OnAddItem(PosItem item)
        {
            // Duplicates are found with Equals on the underlying item, and the error message
            // includes that item's name.
            if (Items.Any(x => x.Item.Item.Equals(item)))
            {
                ShowNotification(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Item.Errors.Existing"), item.Name), Brinevex.Pos.Core.NotificationMessageType.Error);
                return;
            }


            // The new item copies the price type, value, conditional flag and a cloned condition
            // from the last item in the list. With an empty list it gets Amount, zero, false and a
            // new condition. A ProductGroup targets the group, and anything else targets the
            // product.
            var lastItem = Items.LastOrDefault();
            var pItem = new PromotionItem()
            {
                PriceType = lastItem?.PriceType ?? PromotionPriceType.Amount,
                Value = lastItem?.Value ?? decimal.Zero,
                Item = item,
                IsConditional = lastItem?.IsConditional ?? false,
                Condition = lastItem?.Item.Condition.Clone() as PromotionItem.PromotionCondition ?? new PromotionItem.PromotionCondition(),
                Target = item is ProductGroup ? DiscountTarget.Group : DiscountTarget.Product,
            };

            Items.Add(new PromotionItemViewModel(pItem));
        }

        internal void RemoveDayOfWeek(PromotionDayOfWeek day)
        {
            // Clears only the given day's bits and leaves the other selected days as they are.
            SelectedDaysOfWeek &= ~day;
        }

        internal void AddDayOfWeek(PromotionDayOfWeek day)
        {
            SelectedDaysOfWeek |= day;
        }

        internal void Save()
        {
            // An item with validation errors stops the save before the model is changed.
            if (Items.Any(x => x.HasErrors))
            {
                ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.InvalidItems"), Brinevex.Pos.Core.NotificationMessageType.Error);
                return;
            }


            // The day selection and the items are written into the model only at this point.
            Promotion.DaysOfWeek = AllDays ? PromotionDayOfWeek.All : SelectedDaysOfWeek;

            Promotion.Items = Items.Select(x => x.Item).ToList();

            // Read before the service call, so the event payload and the failure path both know
            // whether this was an insert.
            bool isNew = Promotion.Id == null;

            try
            {
                // The service is resolved again on each save rather than held by the view model.
                var service = BrinevexContainer.Resolve<Pos.Loyalty.ILoyaltyService>();

                service.Save(Promotion);

                // Published only after service.Save returns. A thrown exception skips both the
                // event and the success message.
                EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Publish(new PromotionChangedPayload()
                {
                    IsNew = isNew,
                    Promotion = Promotion
                });


                ShowNotification(TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Saved"),
                     Brinevex.Pos.Core.NotificationMessageType.Success);
            }
            catch (Exception ex)
            {
                if (isNew)
                {
                    // Resetting to null keeps isNew true on the next Save attempt, since isNew is
                    // derived from a null Id.
                    Promotion.Id = null; // dezactivate insert
                }

                logger.Error(ex);

                ShowNotification(ex.Message, Brinevex.Pos.Core.NotificationMessageType.Error);
            }
        }

        #endregion

        /// <summary>
        /// Inside a static initializer, GetCurrentMethod is the type initializer, so DeclaringType
        /// is this class and the logger is named after it.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
