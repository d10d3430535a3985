using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// ObservableCollection that adds many items with a single change notification instead of
    /// one per item.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items to the end. With Add one Add is raised that lists all the new items and
        /// the index of the first; with Reset (the default) or any other mode one Reset is raised.
        /// Nothing is raised when there is nothing to add.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Reset)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            CheckReentrancy();

            var items = collection.ToList();
            if (items.Count == 0)
            {
                return;
            }

            var startIndex = Count;
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            if (notificationMode == NotifyCollectionChangedAction.Add)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, startIndex));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
