/*
 * Models a promotion as a set of discounted items with an enabled flag, optional start and end
 * dates, daily start and end times and a set of weekdays. ActualStart and ActualEnd merge the date
 * and time parts into concrete moments. IsActive checks the current clock against them and then
 * against the weekday mask. Missing dates fall back to today and tomorrow, so a promotion without
 * dates is checked against whichever day it is read on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Loyalty
{
    /// <summary>
    /// Each weekday is a single bit, so days can be combined and tested with HasFlag; All is 127,
    /// the sum of the seven bits.
    /// </summary>
    [Flags]
    public enum PromotionDayOfWeek { Monday=1, Tuesday=2, Wednesday=4, Thursday=8, Friday=16, Saturday=32, Sunday=64, All=127 }
}

namespace Brinevex.Pos.Loyalty.Models
{
    public class Promotion
    {
        List<PromotionItem> _items;

        public object Uid { get; set; }

        /// <summary>
        /// Same value as Uid.
        /// </summary>
        public object Id
        {
            get => Uid;
            set => Uid = value;
        }

        public string Name { get; set; }

        /// <summary>
        /// Only the hour and minute of these values are read; the 1970-01-01 date part is ignored,
        /// so the default means midnight.
        /// </summary>
        public DateTime StartTime { get; set; } = new DateTime(1970, 1, 1);
        public DateTime EndTime { get; set; } = new DateTime(1970, 1, 1);

        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public List<PromotionItem> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<PromotionItem>();
                }
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        public bool IsEnabled { get; set; } = true;

        public PromotionDayOfWeek DaysOfWeek { get; set; } = PromotionDayOfWeek.All;

        public bool AllDays
        {
            get { return DaysOfWeek == PromotionDayOfWeek.All; }
        }

        public bool IsActive
        {
            get
            {
                // The window includes its start moment and excludes its end moment.
                if (IsEnabled && ActualStart <= DateTime.Now && ActualEnd > DateTime.Now)
                {
                    if (DaysOfWeek == PromotionDayOfWeek.All)
                        return true;

                    // The weekday mask is mapped case by case because its bit values do not match
                    // the system DayOfWeek numbering, where Sunday is 0.
                    switch (DateTime.Today.DayOfWeek)
                    {
                        case DayOfWeek.Monday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Monday);
                        case DayOfWeek.Tuesday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Tuesday);
                        case DayOfWeek.Wednesday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Wednesday);
                        case DayOfWeek.Thursday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Thursday);
                        case DayOfWeek.Friday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Friday);
                        case DayOfWeek.Saturday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Saturday);
                        case DayOfWeek.Sunday: return DaysOfWeek.HasFlag(PromotionDayOfWeek.Sunday);
                    }
                }

                return false;
            }
        }

        public DateTime ActualStart
        {
            get
            {
                // Example: with no StartDate and a StartTime of 09:30, the result is today at
                // 09:30.
                return (StartDate ?? DateTime.Today).Date.AddHours(StartTime.Hour).AddMinutes(StartTime.Minute);
            }
        }

        public DateTime ActualEnd
        {
            get
            {
                // Without an EndDate the end falls on tomorrow, so with the default 00:00 EndTime
                // a default promotion covers the whole of today.
                return (EndDate ?? DateTime.Today.AddDays(1)).Date.AddHours(EndTime.Hour).AddMinutes(EndTime.Minute);
            }
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
