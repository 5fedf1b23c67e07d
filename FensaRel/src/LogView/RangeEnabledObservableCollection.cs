/*
 * Adds items in bulk to an observable collection, raising one change notification for the whole
 * batch instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace FensaRel.LogView
{
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
    {
        public void InsertRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();

            foreach (var item in items)
            {
                Items.Add(item); // doesn't raise event!
            }

            // A single Reset tells bound views to re-read the whole list.
            this.OnCollectionChanged(new
               NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
