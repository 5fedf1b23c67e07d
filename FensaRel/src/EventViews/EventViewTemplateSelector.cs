/*
 * Two WPF template selectors pick a DataTemplate for an XML item by the name of its first child
 * node, then look the template up by resource key from the container element. The first selector
 * takes XmlElement items and also knows composite view items. The second takes whole XmlDocument
 * items. Either one returns null, leaving WPF's default template choice, when the container is not
 * a FrameworkElement, the item has another type or the name is unknown.
 */
using System.Windows.Controls;
using System.Xml;
using System.Windows;

namespace FensaRel.EventViews
{
    public class EventViewTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement elem = container as FrameworkElement;
            if (elem != null && item != null && item is XmlElement)
            {
                XmlElement itemAsXml = item as XmlElement;
                // Only the first child decides: for an element whose first child is <DrugEvent/>,
                // the key is DrugEventDataTemplate. A text or whitespace first child is named
                // "#text" and falls to default.
                switch (itemAsXml.FirstChild.Name)
                {
                    case "CompositeViewItem":
                        // FindResource searches up the element tree and then the application
                        // resources, and throws if the key is missing. The as cast yields null
                        // when the resource is not a DataTemplate.
                        return elem.FindResource("CompositeEventDataTemplate") as DataTemplate;
                    case "Event":
                        return elem.FindResource("EventDataTemplate") as DataTemplate;
                    case "DrugEvent":
                        return elem.FindResource("DrugEventDataTemplate") as DataTemplate;
                    case "EnumEvent":
                        return elem.FindResource("EnumEventDataTemplate") as DataTemplate;
                    case "IntEvent":
                        return elem.FindResource("IntEventDataTemplate") as DataTemplate;
                    case "DoubleEvent":
                        return elem.FindResource("DoubleEventDataTemplate") as DataTemplate;
                    case "BoolEvent":
                        return elem.FindResource("BoolEventDataTemplate") as DataTemplate;
                    case "StringEvent":
                        return elem.FindResource("StringEventDataTemplate") as DataTemplate;
                    default:
                        break;
                }

            }
            return null;
        }
    }

    public class EventViewTemplateSelector2 : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement elem = container as FrameworkElement;
            if (elem != null && item != null && item is XmlDocument)
            {
                XmlDocument itemAsXml = item as XmlDocument;
                // For a document the first child is usually the root element. An XML declaration
                // comes before it, though, and is named "xml", so such a document reaches default.
                switch (itemAsXml.FirstChild.Name)
                {
                    case "Event":
                        return elem.FindResource("EventDataTemplate") as DataTemplate;
                    case "DrugEvent":
                        return elem.FindResource("DrugEventDataTemplate") as DataTemplate;
                    case "EnumEvent":
                        return elem.FindResource("EnumEventDataTemplate") as DataTemplate;
                    case "IntEvent":
                        return elem.FindResource("IntEventDataTemplate") as DataTemplate;
                    case "DoubleEvent":
                        return elem.FindResource("DoubleEventDataTemplate") as DataTemplate;
                    case "BoolEvent":
                        return elem.FindResource("BoolEventDataTemplate") as DataTemplate;
                    case "StringEvent":
                        return elem.FindResource("StringEventDataTemplate") as DataTemplate;
                    default:
                        break;
                }

            }
            return null;
        }
    }
}
