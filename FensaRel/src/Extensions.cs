/*
 * Reads the id and key of a scenario view item that can hold one of several event kinds, and
 * `EventId` can also write the id. `ValueEvent` picks the first value event that is set, and both
 * `EventId` and `EventKey` use the same order: value events first, then the composite item, then
 * `event_`, then `DrugEvent`. For a value event whose `UnsetEvent` exists and has `ShowMainEvent`
 * false, the unset event is the one read or written instead of the value event itself.
 */
using Zalrevel.ScenarioFileLib;

namespace FensaRel
{
    public static class Extensions
    {
        /// <summary>
        /// Gets, and optionally sets, the event id of an AnyViewItemType
        /// </summary>
        public static string EventId(this AnyViewItemType c, string id = null)
        {
            // A null item returns an empty string instead of throwing, and nothing is set.
            if (null == c) return string.Empty;

            // A null or empty id means read-only, so this method can never set an id to the empty
            // string.
            bool willSet = !string.IsNullOrEmpty(id);
            var value = c.ValueEvent();

            if (null != value)
            {
                // Example: a `BoolEvent` whose `UnsetEvent` has `ShowMainEvent` false gets the
                // unset event's id read or written, and if `ShowMainEvent` is true the bool
                // event's own id is used.
                if (null != value.UnsetEvent && value.UnsetEvent.ShowMainEvent == false)
                {
                    if (willSet)
                    {
                        value.UnsetEvent.Id = id;
                    }
                    return value.UnsetEvent.Id;
                }
                else
                {
                    if (willSet)
                    {
                        ((IViewItemType)value).Id = id;
                    }
                    return ((IViewItemType)value).Id;
                }
            }

            // Reached only when none of the five value-event fields is set.
            if (null != c.CompositeViewItem)
            {
                if (willSet)
                {
                    c.CompositeViewItem.Id = id;
                }
                return c.CompositeViewItem.Id;
            }

            if (null != c.event_)
            {
                if (willSet)
                {
                    ((IViewItemType)c.event_).Id = id;
                }
                return ((IViewItemType)c.event_).Id;
            }

            if (null != c.DrugEvent)
            {
                if (willSet)
                {
                    c.DrugEvent.Id = id;
                }
                return c.DrugEvent.Id;
            }

            // Thrown when no value event, composite item, `event_` or `DrugEvent` is set on the
            // item.
            throw new System.Exception("Unexpected view item type: " + c.ChoiceSelectedElement);
        }

        public static uint EventKey(this AnyViewItemType c)
        {
            // A null item returns 0.
            if (null == c) return 0;

            var value = c.ValueEvent();
            if (null != value)
            {
                // Uses the same choice as `EventId`, so the key and the id always come from the
                // same object.
                if (null != value.UnsetEvent && value.UnsetEvent.ShowMainEvent == false)
                {
                    return value.UnsetEvent.Key;
                }
                else
                {
                    return ((IViewItemType)value).Key;
                }
            }

            if (null != c.CompositeViewItem)
            {
                return c.CompositeViewItem.Key;
            }

            if (null != c.event_)
            {
                return ((IViewItemType)c.event_).Key;
            }

            if (null != c.DrugEvent)
            {
                return c.DrugEvent.Key;
            }

            throw new System.Exception("Unexpected view item type: " + c.ChoiceSelectedElement);
        }

        public static IValueEventType ValueEvent(this AnyViewItemType v)
        {
            // The first non-null field wins in this fixed order, so if several are set, the later
            // ones are ignored.
            if (null != v.BoolEvent) return v.BoolEvent;
            if (null != v.IntEvent) return v.IntEvent;
            if (null != v.DoubleEvent) return v.DoubleEvent;
            if (null != v.EnumEvent) return v.EnumEvent;
            if (null != v.StringEvent) return v.StringEvent;
            return null;
        }

    }
}
