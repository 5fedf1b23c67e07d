/*
 * Turns scenario XML into the matching event view model. Parse reads the XML into an
 * AnyViewItemType, and ParseAnyViewItem picks a subclass by the name of the chosen element, then
 * finishes each model the same way. Parse turns any exception into null.
 */
using System;

namespace FensaRel.EventViews
{
    public class ValueEventFactory
    {
        static public ValueEvent_VM ParseAnyViewItem(Zalrevel.ScenarioFileLib.AnyViewItemType node)
        {
            ValueEvent_VM   ret  = null;
            if (null == node){ return null; }
            // Int and Double both map to the numeric model; an unknown element returns null before
            // any setup is done.
            switch (node.ChoiceSelectedElement)
            {
                case "CompositeViewItem":   ret = new ValueEvent_Composite_VM(node.CompositeViewItem); break;
                case "EnumEvent":           ret = new ValueEvent_Enum_VM(node.EnumEvent);               break;
                case "BoolEvent":           ret = new ValueEvent_Bool_VM(node.BoolEvent);               break;
                case "IntEvent":            ret = new ValueEvent_Numeric_VM(node.IntEvent);             break;
                case "DoubleEvent":         ret = new ValueEvent_Numeric_VM(node.DoubleEvent);          break;
                case "StringEvent":         ret = new ValueEvent_String_VM(node.StringEvent);           break;
                case "event_":              ret = new ValueEvent_VM(node.event_);                       break;
                case "DrugEvent":           ret = new ValueEvent_Drug_VM(node.DrugEvent);               break;
                default:
                {
                    return null;
                }
            }
            ret.EventType = node.ChoiceSelectedElement;
            // The model is left unselected when the preselect attribute is absent.
            ret.IsSelected = node.IsValidPreselectInView ? node.PreselectInView : false;
            // Each model keeps its own XML, then refreshes its text and sets up its parameters, in
            // that order.
            ret.Xml = node.ToXml();
            ret.RefreshEventText();
            ret.SetupParameters();
            return ret;
        }

        static public ValueEvent_VM Parse(string data)
        {
            ValueEvent_VM        ret    = null;
            try
            {
                var     docIn         = data;
                var     anyViewItemIn = new Zalrevel.ScenarioFileLib.AnyViewItemType();
                anyViewItemIn.FromXml(docIn);

                ret                   = ValueEventFactory.ParseAnyViewItem(anyViewItemIn);

            }
            catch (Exception)
            {
                ret = null;
            }
            return ret;
        }

    }
}
