/*
 * Raises collection-change notifications on the thread of the first subscriber that belongs to a
 * WPF dispatcher. `OnCollectionChanged` scans the handlers for one whose target is a
 * `DispatcherObject`. If the calling thread lacks access to that dispatcher, it re-enters itself
 * through a blocking `Invoke` at `DataBind` priority. Otherwise it calls every handler directly in
 * order.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;


namespace FensaRel
{
    // https://stackoverflow.com/questions/9998037/observablecollection-and-wpf-thread-safe-update/10002454#10002454
    /// <summary>
    /// An observablecollection that has been translated to be thread safe
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Overriding the event gives this class its own invocation list, which
        /// `OnCollectionChanged` inspects for handler targets.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {

            NotifyCollectionChangedEventHandler collectionChanged = CollectionChanged;
            if (collectionChanged != null)
            {
                // Example: with a handler on a WPF control and one on a plain object, the
                // control's dispatcher is chosen; static handlers have a null `Target` and are
                // skipped.
                var dispatcher =
                    collectionChanged.GetInvocationList()
                        .Cast<NotifyCollectionChangedEventHandler>()
                        .Select(
                            nh =>
                            new
                            {
                                nh,
                                dpo = nh.Target as DispatcherObject
                            })
                        .Where(a => a.dpo != null)
                        .Select(a => a.dpo.Dispatcher)
                        .FirstOrDefault();

                // If no subscriber is a `DispatcherObject`, `dispatcher` is null and the handlers
                // run on the calling thread; `Invoke` makes the caller wait until they finish.
                if(dispatcher!=null && !dispatcher.CheckAccess())
                    dispatcher.Invoke(
                        DispatcherPriority.DataBind, new System.Action(() => OnCollectionChanged(e)));
                else
                {
                    // Each handler gets this collection as the sender and the original event args.
                    foreach (System.Delegate nh in collectionChanged.GetInvocationList())
                    {
                        ((NotifyCollectionChangedEventHandler)nh)(this, e);
                    }
                }
                     
            }
        }

    }
}
