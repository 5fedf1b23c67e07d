/*
 * Chooses how each event view model is drawn in WPF. When an items control or content presenter
 * asks for a template, the selector reads the item's event type and looks up a DataTemplate by a
 * fixed resource key through the container. Items of any other class, or with an unmatched type,
 * get null, so WPF falls back to its default presentation.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
    public class EventDataTempelateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches this element, then its ancestors, then application resources,
            // and throws if the key is found nowhere. "as DataTemplate" turns a resource that is
            // not a template into null.
            FrameworkElement element = container as FrameworkElement;

            ValueEvent_VM ev = item as ValueEvent_VM;

            if (ev != null)
            {
                switch (ev.Type)
                {
                    case EventTypes.Event:
                        {
                            return element.FindResource("Event_DT") as DataTemplate;
                        }
                    case EventTypes.CompositeSingleEvent:
                        {
                            return element.FindResource("CompositeSingleEvent_DT") as DataTemplate;
                        }
                    case EventTypes.CompositeMultipleEvent:
                        {
                            return element.FindResource("CompositeMultipleEvent_DT") as DataTemplate;
                        }
                    case EventTypes.IntEvent:
                    // Integer and double events share one numeric template.
                    case EventTypes.DoubleEvent:
                        {
                            return element.FindResource("NumericEvent_DT") as DataTemplate;
                        }
                    case EventTypes.StringEvent:
                        {
                            return element.FindResource("StringEvent_DT") as DataTemplate;
                        }
                    case EventTypes.BoolEvent:
                        {
                            return element.FindResource("BoolEvent_DT") as DataTemplate;
                        }
                    case EventTypes.EnumEventSingle:
                        {
                            return element.FindResource("EnumEventSingle_DT") as DataTemplate;
                        }
                    case EventTypes.EnumEventMultiple:
                        {
                            return element.FindResource("EnumEventMultiple_DT") as DataTemplate;
                        }
                }
                
            }
            // Reached for items that are not ValueEvent_VM and for event types with no case above.
            return null;
        }
    }
}
