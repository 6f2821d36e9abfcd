/*
 * Extends ObservableCollection with bulk operations that add many items while holding back the
 * per-item CollectionChanged events, then announce the whole batch with a single Reset
 * notification. A private flag, checked by the overridden OnCollectionChanged, turns the
 * suppression on and off around each batch. ReplaceAll reuses the flag to hide the clear as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Brinevex.Pos.Common
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Only CollectionChanged is held back; the base class still raises PropertyChanged for
        /// Count and the indexer on each Add.
        /// </summary>
        private bool _suppressNotification;

        public RangeObservableCollection()
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification) base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            _suppressNotification = true;
            foreach (var item in list)
            {
                Add(item);
            }
            _suppressNotification = false;

            // Reset tells listeners to re-read the whole collection; it is raised even when the
            // input was empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> list, Func<T, bool> condition)
        {
            if (list == null) throw new ArgumentNullException("list");

            _suppressNotification = true;
            foreach (var item in list)
            {
                // Items for which condition returns false are skipped, but the Reset is still
                // raised.
                if (condition(item))
                {
                    Add(item);
                }
            }
            _suppressNotification = false;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceAll(IEnumerable<T> list)
        {
            // A null list throws before anything is cleared, leaving the contents unchanged.
            if (list == null) throw new ArgumentNullException("list");

            _suppressNotification = true;

            // Suppression is already on, so the clear raises no Reset of its own; AddRange later
            // turns suppression off and raises one Reset that covers both the clear and the
            // additions.
            this.ClearItems();

            AddRange(list);
        }
    }
}
