// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding): the events-view types that
// FensaRel's events panel (EventViews/) reads. Working replacement (logic): XML data classes bound with
// XmlSerializer; an optional attribute is IsValidX when it was read or set. Layout:
//   <EventView><Categories><Category Key="0" ColorIndex=".." IconId=".."><DisplayName>..</DisplayName>
//     <ViewItems><DisplayName>..</DisplayName><ViewItem><BoolEvent Id=".." Key="1" Alias=".."/></ViewItem>
//     </ViewItems></Category></Categories></EventView>
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Zalrevel.ScenarioFileLib
{
    internal static class EventsXml
    {
        internal static T Read<T>(string xml, string root)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(root)).Deserialize(reader);
        }

        internal static string Write(object value, string root)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var writer = new StringWriter())
            {
                using (var xw = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    new XmlSerializer(value.GetType(), new XmlRootAttribute(root)).Serialize(xw, value, ns);
                return writer.ToString();
            }
        }
    }

    public class InstructorPropertiesType
    {
        [XmlAttribute] public string EventInfo { get; set; }
        public bool IsValidEventInfo => EventInfo != null;
        [XmlAttribute] public uint Count { get; set; }
        [XmlIgnore] public bool CountSpecified { get; set; }
        public bool IsValidCount => CountSpecified;
        [XmlAttribute] public uint HideWhenTimeInView_Seconds { get; set; }
        [XmlIgnore] public bool HideWhenTimeInView_SecondsSpecified { get; set; }
        public bool IsValidHideWhenTimeInView_Seconds => HideWhenTimeInView_SecondsSpecified;
        [XmlAttribute] public bool Critical { get; set; }
        [XmlIgnore] public bool CriticalSpecified { get; set; }
        public bool IsValidCritical => CriticalSpecified;
        [XmlAttribute] public bool Trigger { get; set; }
        [XmlIgnore] public bool TriggerSpecified { get; set; }
        public bool IsValidTrigger => TriggerSpecified;
        [XmlAttribute] public bool Highlight { get; set; }
        [XmlIgnore] public bool HighlightSpecified { get; set; }
        public bool IsValidHighlight => HighlightSpecified;
        [XmlAttribute] public bool CanAutoTrigger { get; set; }
        [XmlIgnore] public bool CanAutoTriggerSpecified { get; set; }
        public bool IsValidCanAutoTrigger => CanAutoTriggerSpecified;
        [XmlAttribute] public bool Checkable { get; set; }
        [XmlIgnore] public bool CheckableSpecified { get; set; }
        public bool IsValidCheckable => CheckableSpecified;
        [XmlAttribute("Checked")] public bool checked_ { get; set; }
        [XmlIgnore] public bool checked_Specified { get; set; }
        public bool IsValidChecked => checked_Specified;
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
    }

    public partial interface IViewItemType
    {
        bool IsValidKey { get; }
        string Alias { get; set; }
        bool IsValidAlias { get; }
        string MediaFileName { get; set; }
        bool IsValidMediaFileName { get; }
        int MediaHeight { get; set; }
        bool IsValidMediaHeight { get; }
        int MediaWidth { get; set; }
        bool IsValidMediaWidth { get; }
        InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class UnsetEventType
    {
        public bool IsValidKey => true;
        public string Alias { get; set; }
        public bool IsValidAlias => Alias != null;
        public string MediaFileName { get; set; }
        public bool IsValidMediaFileName => MediaFileName != null;
        public int MediaHeight { get; set; }
        public bool IsValidMediaHeight => MediaHeight != 0;
        public int MediaWidth { get; set; }
        public bool IsValidMediaWidth => MediaWidth != 0;
        public InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class ViewItemType
    {
        public bool IsValidKey => true;
        [XmlAttribute] public string Alias { get; set; }
        public bool IsValidAlias => Alias != null;
        [XmlAttribute] public string MediaFileName { get; set; }
        public bool IsValidMediaFileName => MediaFileName != null;
        [XmlAttribute] public int MediaHeight { get; set; }
        [XmlIgnore] public bool MediaHeightSpecified { get; set; }
        public bool IsValidMediaHeight => MediaHeightSpecified;
        [XmlAttribute] public int MediaWidth { get; set; }
        [XmlIgnore] public bool MediaWidthSpecified { get; set; }
        public bool IsValidMediaWidth => MediaWidthSpecified;
        [XmlAttribute] public bool AllowReportWithoutValue { get; set; }
        [XmlIgnore] public bool AllowReportWithoutValueSpecified { get; set; }
        public bool IsValidAllowReportWithoutValue => AllowReportWithoutValueSpecified;
        [XmlAttribute] public bool ShowAsSimple { get; set; }
        [XmlIgnore] public bool ShowAsSimpleSpecified { get; set; }
        public bool IsValidShowAsSimple => ShowAsSimpleSpecified;
        public TranslatableStringType Explanation { get; set; }
        public InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class BoolEventType
    {
        [XmlAttribute] public bool PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
        [XmlAttribute] public bool AutoSetTo { get; set; }
        [XmlIgnore] public bool AutoSetToSpecified { get; set; }
        public bool IsValidAutoSetTo => AutoSetToSpecified;
    }

    public partial class IntEventType
    {
        [XmlAttribute] public string Unit { get; set; }
        public bool IsValidUnit => Unit != null;
        [XmlAttribute] public int MinValue { get; set; }
        [XmlAttribute] public int MaxValue { get; set; }
        [XmlAttribute] public int PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
    }

    public partial class DoubleEventType
    {
        [XmlAttribute] public string Unit { get; set; }
        public bool IsValidUnit => Unit != null;
        [XmlAttribute] public double MinValue { get; set; }
        [XmlAttribute] public double MaxValue { get; set; }
        [XmlAttribute] public double PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
    }

    public partial class StringEventType
    {
        [XmlAttribute] public string PreselectedValue { get; set; }
        public bool IsValidPreselectedValue => PreselectedValue != null;
    }

    public class EnumValueType
    {
        [XmlText] public string PrimitiveValue { get; set; }
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        public bool IsValidPreselectInView => PreselectInViewSpecified;
    }

    public partial class EnumEventType
    {
        [XmlAttribute] public bool AllowMultiple { get; set; }
        [XmlIgnore] public bool AllowMultipleSpecified { get; set; }
        public bool IsValidAllowMultiple => AllowMultipleSpecified;
        [XmlElement("EnumValue")] public List<EnumValueType> EnumValueCol { get; set; } = new List<EnumValueType>();
    }

    public partial class CompositeViewItemType
    {
        [XmlAttribute] public Enumerations.CompositeTypeEnum CompositeType { get; set; }
        public ViewItemsType ViewItems { get; set; }
    }

    public class DrugConcentrationType
    {
        [XmlAttribute] public double ConcentrationValue { get; set; }
        [XmlAttribute] public string DividendUnit { get; set; }
        [XmlAttribute] public string DivisorUnit { get; set; }
    }

    public class DrugDoseOrRateType
    {
        [XmlAttribute] public double DefaultValue { get; set; }
        [XmlAttribute] public double MinValue { get; set; }
        [XmlAttribute] public double MaxValue { get; set; }
        [XmlAttribute] public double DisplayDecimals { get; set; }
        [XmlAttribute] public double ConversionFactorToISO { get; set; }
        [XmlAttribute] public bool IsRelativePatientWeight { get; set; }
        [XmlIgnore] public bool IsRelativePatientWeightSpecified { get; set; }
        public bool IsValidIsRelativePatientWeight => IsRelativePatientWeightSpecified;
        [XmlAttribute] public string InfusionRateUnit { get; set; }
        public bool IsValidInfusionRateUnit => InfusionRateUnit != null;
    }

    public class DrugAdminType
    {
        [XmlAttribute] public string RouteEnumId { get; set; }
        [XmlAttribute] public string VSIITmpDisplayName { get; set; }
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        [XmlIgnore] public bool IsValidPreselectInView { get => PreselectInViewSpecified; set => PreselectInViewSpecified = value; }
        [XmlAttribute] public bool StopAdmin { get; set; }
        [XmlIgnore] public bool StopAdminSpecified { get; set; }
        public bool IsValidStopAdmin => StopAdminSpecified;
        [XmlAttribute] public bool ShowPatientWeight { get; set; }
        [XmlIgnore] public bool ShowPatientWeightSpecified { get; set; }
        public bool IsValidShowPatientWeight => ShowPatientWeightSpecified;
        public DrugConcentrationType Concentration { get; set; }
        public DrugDoseOrRateType DoseOrRate { get; set; }
        [XmlElement("AllowAdjusting")] public List<Enumerations.DoseAdjustEnum> AllowAdjustingCol { get; set; } = new List<Enumerations.DoseAdjustEnum>();
    }

    public partial class DrugEventType
    {
        [XmlElement("DrugAdmin")] public List<DrugAdminType> DrugAdminCol { get; set; } = new List<DrugAdminType>();
    }

    public partial class AnyViewItemType
    {
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        public bool IsValidPreselectInView => PreselectInViewSpecified;

        public string ToXml() { return EventsXml.Write(this, "ViewItem"); }

        public void FromXml(string xml)
        {
            AnyViewItemType read = EventsXml.Read<AnyViewItemType>(xml, "ViewItem");
            foreach (var p in typeof(AnyViewItemType).GetProperties())
                if (p.CanWrite) p.SetValue(this, p.GetValue(read));
        }
    }

    public class ViewItemsType
    {
        public TranslatableStringType DisplayName { get; set; }
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlElement("ViewItem")] public List<AnyViewItemType> ViewItemCol { get; set; } = new List<AnyViewItemType>();

        public void FromXml(string xml)
        {
            ViewItemsType read = EventsXml.Read<ViewItemsType>(xml, "ViewItems");
            DisplayName = read.DisplayName;
            ColorIndex = read.ColorIndex;
            ColorIndexSpecified = read.ColorIndexSpecified;
            ViewItemCol = read.ViewItemCol;
        }
    }

    public class CategoryType
    {
        public TranslatableStringType DisplayName { get; set; }
        public ReporterRoleIdsType ReporterRoleIds { get; set; }
        [XmlAttribute] public string IconId { get; set; }
        public bool IsValidIconId => IconId != null;
        [XmlAttribute] public uint Key { get; set; }
        [XmlIgnore] public bool KeySpecified { get; set; }
        public bool IsValidKey => KeySpecified;
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlElement("ViewItems")] public List<ViewItemsType> ViewItemsCol { get; set; } = new List<ViewItemsType>();
    }

    public class CategoriesType
    {
        [XmlElement("Category")] public List<CategoryType> CategoryCol { get; set; } = new List<CategoryType>();
    }

    public partial class EventViewType
    {
        public CategoriesType Categories { get; set; }

        public void FromXml(string xml)
        {
            EventViewType read = EventsXml.Read<EventViewType>(xml, "EventView");
            foreach (var p in typeof(EventViewType).GetProperties())
                if (p.CanWrite) p.SetValue(this, p.GetValue(read));
        }
    }
}
