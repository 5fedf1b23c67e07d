// Stand-in for Zalrevel.UnifiedLogLib, the maker's session-log XML binding.
// Working replacement (logic): the log element with its kind and level, as far as 003 reads it; other parts add
// their members to these partial classes.
// Stand-in for Zalrevel.UnifiedLogLib, the maker's session-log XML binding: the log items FensaRel's log view
// reads, grades and writes back. Working replacement (logic): a log element reads and writes its XML,
//   <LogElements><LogElement Id="3" When_msec="75000" Level="1"><Comment NumericGrade="1">
//     <Message>text</Message><Argument Name="n" Value="v"/></Comment></LogElement></LogElements>
// with one child element naming its item (Event for the event_ choice); a written element reads back the same.
// Stand-in for Zalrevel.UnifiedLogLib, the maker's session-log XML binding: the members only the instructor
// program (012) calls. Working replacement (logic): reads the CPR event list (CPREvents.xml), the CPR guideline
// settings (CPRGuidelines.xml) and the session time of a session log (EventLog.xml) from XML. Elements carry their
// values as a Type/Value attribute or as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using static Zalrevel.UnifiedLogLib.Enumerations;
using System.Globalization;

namespace Zalrevel.UnifiedLogLib
{
    /// <summary>One element of a session log: which kind it is and, when set, its detail level.</summary>
    public partial class LogElementType
    {
        int level;

        public LogItemType LogItem { get; set; } = new LogItemType();

        /// <summary>True once Level was set.</summary>
        public bool IsValidLevel { get; set; }

        public int Level
        {
            get => level;
            set { level = value; IsValidLevel = true; }
        }
    }

    /// <summary>The choice of element a log item holds.</summary>
    public partial class LogItemType
    {
        /// <summary>Element name of the chosen item, e.g. "Comment" or "ParameterValues".</summary>
        public string ChoiceSelectedElement { get; set; }
    }
}

namespace Zalrevel.UnifiedLogLib
{
    // Enumerations is a class of the library (012 calls its TYPEEventParamToString), partial across the files.
    public static partial class Enumerations
    {
        public enum CorrectnessEnum { Unset, Correct, Incorrect }
    }
}

namespace Zalrevel.UnifiedLogLib
{
    /// <summary>A log item the instructor can grade, with a string grade and/or a numeric grade.</summary>
    public interface IGradeableLogItemType
    {
        bool IsValidStringGrade { get; set; }
        string StringGrade { get; set; }
        bool IsValidNumericGrade { get; set; }
        int NumericGrade { get; set; }
    }

    public abstract class GradeableLogItemType : IGradeableLogItemType
    {
        string stringGrade;
        int numericGrade;

        [XmlAttribute] public string StringGrade { get => stringGrade; set { stringGrade = value; StringGradeSpecified = value != null; } }
        [XmlIgnore] public bool StringGradeSpecified { get; set; }
        [XmlIgnore] public bool IsValidStringGrade { get => StringGradeSpecified; set => StringGradeSpecified = value; }

        [XmlAttribute] public int NumericGrade { get => numericGrade; set { numericGrade = value; NumericGradeSpecified = true; } }
        [XmlIgnore] public bool NumericGradeSpecified { get; set; }
        [XmlIgnore] public bool IsValidNumericGrade { get => NumericGradeSpecified; set => NumericGradeSpecified = value; }
    }

    /// <summary>A text element.</summary>
    public class LogTextType
    {
        [XmlText] public string PrimitiveValue { get; set; }
    }

    public class NameValueType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class ArgumentsType
    {
        [XmlElement("Argument")] public List<NameValueType> NameValueCol { get; set; } = new List<NameValueType>();
    }

    public class CommentType : GradeableLogItemType
    {
        public LogTextType Message { get; set; }
        public ArgumentsType Arguments { get; set; }
        [XmlAttribute("CommentType")] public CorrectnessEnum CommentTypeA { get; set; }
        [XmlIgnore] public bool CommentTypeASpecified { get; set; }
        [XmlIgnore] public bool IsValidCommentType { get => CommentTypeASpecified; set => CommentTypeASpecified = value; }
    }

    public class InstructorFeedbackType : GradeableLogItemType
    {
        public LogTextType Feedback { get; set; }
        public ArgumentsType Arguments { get; set; }
    }

    public class CompositeEventStartType : GradeableLogItemType
    {
        [XmlAttribute] public string EventId { get; set; }
    }

    public class EventType : GradeableLogItemType
    {
        [XmlAttribute] public string EventId { get; set; }
        [XmlAttribute] public string Alias { get; set; }
        [XmlIgnore] public bool IsValidAlias => Alias != null;
        [XmlAttribute] public bool NotInScenario { get; set; }
        [XmlIgnore] public bool NotInScenarioSpecified { get; set; }
        [XmlIgnore] public bool IsValidNotInScenario => NotInScenarioSpecified;
        [XmlElement("Value")] public List<string> EventValueCol { get; set; } = new List<string>();
    }

    public class DrugEventType : GradeableLogItemType
    {
        [XmlAttribute] public string DrugId { get; set; }
        [XmlAttribute] public string RouteEnumId { get; set; }
        [XmlAttribute] public bool Started { get; set; }
        [XmlIgnore] public bool StartedSpecified { get; set; }
        [XmlIgnore] public bool IsValidStarted => StartedSpecified;
        [XmlAttribute] public int CapTotalSeconds { get; set; }
        [XmlIgnore] public bool CapTotalSecondsSpecified { get; set; }
        [XmlIgnore] public bool IsValidCapTotalSeconds => CapTotalSecondsSpecified;
        [XmlAttribute] public bool NotInScenario { get; set; }
        [XmlIgnore] public bool NotInScenarioSpecified { get; set; }
        [XmlIgnore] public bool IsValidNotInScenario => NotInScenarioSpecified;
        [XmlAttribute] public string DoseAndUnit { get; set; }
        [XmlIgnore] public bool IsValidDoseAndUnit => DoseAndUnit != null;
        [XmlAttribute] public double Dose_ISO { get; set; }
        [XmlIgnore] public bool Dose_ISOSpecified { get; set; }
        [XmlIgnore] public bool IsValidDose_ISO => Dose_ISOSpecified;
        [XmlAttribute] public string ConcentrationAndUnit { get; set; }
        [XmlIgnore] public bool IsValidConcentrationAndUnit => ConcentrationAndUnit != null;
        [XmlAttribute] public string Alias { get; set; }
        [XmlIgnore] public bool IsValidAlias => Alias != null;
    }

    public class ParameterValueType
    {
        [XmlAttribute] public string ParamId { get; set; }
        [XmlAttribute] public string ParamValue { get; set; }
    }

    public class ParameterValuesType : GradeableLogItemType
    {
        [XmlElement("ParameterValue")] public List<ParameterValueType> ParameterValueCol { get; set; } = new List<ParameterValueType>();
    }

    public class UserDefinedVariableType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class UserDefinedVariablesType
    {
        [XmlElement("UDV")] public List<UserDefinedVariableType> UDVCol { get; set; } = new List<UserDefinedVariableType>();
    }

    public class FastForwardStartType
    {
        [XmlAttribute] public int Seconds { get; set; }
    }

    public class FastForwardStopType
    {
    }

    public partial class LogItemType
    {
        public ParameterValuesType InitialParameterValues { get; set; }
        public ParameterValuesType FinalParameterValues { get; set; }
        public ParameterValuesType ParameterValues { get; set; }
        public UserDefinedVariablesType InitialUdvValues { get; set; }
        public UserDefinedVariablesType FinalUdvValues { get; set; }
        public CommentType Comment { get; set; }
        public InstructorFeedbackType InstructorFeedback { get; set; }
        public CompositeEventStartType CompositeEventStart { get; set; }
        public EventType event_ { get; set; }
        public DrugEventType DrugEvent { get; set; }
        public FastForwardStartType FastForwardStart { get; set; }
        public FastForwardStopType FastForwardStop { get; set; }

        /// <summary>The XML element name of a choice (the event_ choice is written as Event).</summary>
        internal static string ElementName(string choice) => choice == "event_" ? "Event" : choice;
        internal static string ChoiceName(string element) => element == "Event" ? "event_" : element;
    }

    public partial class LogElementType
    {
        static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        public int Id { get; set; }
        public long When_msec { get; set; }

        /// <summary>The element as it was read, kept beside the edited one (not written).</summary>
        public LogElementType OriginalLogElement { get; set; }

        public string ToXml() => ToElement().ToString(SaveOptions.DisableFormatting);

        public void FromXml(string xml) => Read(XElement.Parse(xml));

        internal XElement ToElement()
        {
            var e = new XElement("LogElement", new XAttribute("Id", Id), new XAttribute("When_msec", When_msec));
            if (IsValidLevel)
                e.Add(new XAttribute("Level", Level));
            string choice = LogItem?.ChoiceSelectedElement;
            object item = choice == null ? null : typeof(LogItemType).GetProperty(choice)?.GetValue(LogItem);
            if (item != null)
            {
                var doc = new XDocument();
                using (XmlWriter writer = doc.CreateWriter())
                {
                    var ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    Serializer(item.GetType(), LogItemType.ElementName(choice)).Serialize(writer, item, ns);
                }
                e.Add(doc.Root);
            }
            return e;
        }

        internal void Read(XElement e)
        {
            Id = (int?)e.Attribute("Id") ?? 0;
            When_msec = (long?)e.Attribute("When_msec") ?? 0;
            int? level = (int?)e.Attribute("Level");
            if (level.HasValue) Level = level.Value; else IsValidLevel = false;
            LogItem = new LogItemType();
            XElement child = e.Elements().FirstOrDefault();
            if (child == null)
                return;
            string choice = LogItemType.ChoiceName(child.Name.LocalName);
            var property = typeof(LogItemType).GetProperty(choice);
            if (property == null || property.Name == nameof(LogItemType.ChoiceSelectedElement))
                throw new FormatException("Unknown log item " + child.Name.LocalName);
            using (XmlReader reader = child.CreateReader())
                property.SetValue(LogItem, Serializer(property.PropertyType, child.Name.LocalName).Deserialize(reader));
            LogItem.ChoiceSelectedElement = choice;
        }

        static XmlSerializer Serializer(Type type, string root)
        {
            lock (serializers)
            {
                XmlSerializer s;
                string key = type.FullName + "/" + root;
                if (!serializers.TryGetValue(key, out s))
                    serializers[key] = s = new XmlSerializer(type, new XmlRootAttribute(root));
                return s;
            }
        }
    }

    public class LogElementsType
    {
        public List<LogElementType> LogElementCol { get; } = new List<LogElementType>();

        public void FromXml(string xml)
        {
            LogElementCol.Clear();
            foreach (XElement e in XElement.Parse(xml).Elements("LogElement"))
            {
                var element = new LogElementType();
                element.Read(e);
                LogElementCol.Add(element);
            }
        }
    }
}

namespace Zalrevel.UnifiedLogLib
{
    public static partial class Enumerations
    {
        public enum TYPEEvent
        {
            OBJECTIVE_DATA,
            OBJECTIVE_REPORT
        }

        public enum TYPEEventParam
        {
            TID_EVENTPARAM_AMOUNTDEPTH,
            TID_EVENTPARAM_AMOUNTHANDPOSITION,
            TID_EVENTPARAM_AMOUNTRATE,
            TID_EVENTPARAM_AMOUNTRELEASE,
            TID_EVENTPARAM_AMOUNTVOLUME,
            TID_EVENTPARAM_AVERAGECOMPRESSIONRATE,
            TID_EVENTPARAM_AVERAGECOMPRESSIONSBETWEENVENTILATIONS,
            TID_EVENTPARAM_AVERAGEDEPTH,
            TID_EVENTPARAM_AVERAGEPAUSE,
            TID_EVENTPARAM_AVERAGEVOLUME,
            TID_EVENTPARAM_CCQ,
            TID_EVENTPARAM_COMPRESSIONCOUNT,
            TID_EVENTPARAM_RECENTAVG_COMPRESSIONSCORE,
            TID_EVENTPARAM_TOTALSCORE,
            TID_EVENTPARAM_VENTILATIONCOUNT,
            TID_EVENTPARAM_VENTILATIONSCORE
        }

        /// <summary>The name a parameter type has in the XML.</summary>
        public static string TYPEEventParamToString(TYPEEventParam type)
        {
            return type.ToString();
        }
    }

    static class XmlValues
    {
        /// <summary>The value of an element: its Value attribute, else its text.</summary>
        internal static string ValueOf(XElement element)
        {
            return element == null ? null : ((string)element.Attribute("Value") ?? element.Value);
        }
    }

    /// <summary>One parameter of an event: its type name and value.</summary>
    public class EvtParam
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>One logged event with its parameters.</summary>
    public class Evt
    {
        public string Type { get; set; }
        public List<EvtParam> ParamCol { get; } = new List<EvtParam>();
    }

    /// <summary>A list of events: &lt;EventList&gt;&lt;Evt Type=".."&gt;&lt;Param Type=".." Value=".."/&gt;...</summary>
    public class EventList
    {
        public List<Evt> EvtCol { get; } = new List<Evt>();

        public void FromXml(string xml)
        {
            EvtCol.Clear();
            foreach (XElement e in XDocument.Parse(xml).Root.Elements("Evt"))
            {
                Evt evt = new Evt { Type = (string)e.Attribute("Type") };
                evt.ParamCol.AddRange(e.Elements().Select(p => new EvtParam { Type = (string)p.Attribute("Type"), Value = XmlValues.ValueOf(p) }));
                EvtCol.Add(evt);
            }
        }
    }

    /// <summary>A guideline setting's value as written in the file.</summary>
    public class GuideLineSetting
    {
        public string Value { get; set; }
    }

    /// <summary>The CPR guideline limits of the session (each setting is null when the file does not name it).</summary>
    public class GuideLineSettings
    {
        public GuideLineSetting CompressionDepthMin { get; private set; }
        public GuideLineSetting CompressionDepthMax { get; private set; }
        public GuideLineSetting CompressionRateMin { get; private set; }
        public GuideLineSetting CompressionRateMax { get; private set; }
        public GuideLineSetting CompressionTooDeepSetting { get; private set; }
        public GuideLineSetting VentilationVolumeMin { get; private set; }
        public GuideLineSetting VentilationVolumeMax { get; private set; }
        public GuideLineSetting VentilationRateMinDuringCPR { get; private set; }
        public GuideLineSetting VentilationRateMaxDuringCPR { get; private set; }
        public GuideLineSetting UsingHandPosForScore { get; private set; }

        public void FromXml(string xml)
        {
            XElement root = XDocument.Parse(xml).Root;
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(GuideLineSetting)))
            {
                XElement e = root.Element(property.Name);
                property.SetValue(this, e == null ? null : new GuideLineSetting { Value = XmlValues.ValueOf(e) });
            }
        }
    }

    /// <summary>A date and time as the log writes it (ISO 8601, UTC).</summary>
    public class XmlDateTime
    {
        public XmlDateTime(DateTime value)
        {
            AsDateTime = value;
        }

        public DateTime AsDateTime { get; private set; }
    }

    /// <summary>A session log: &lt;Log SessionDateTime_UTC=".."&gt;.</summary>
    public class Log
    {
        public XmlDateTime SessionDateTime_UTC { get; set; }
    }

    public static class ClassFactory
    {
        /// <summary>Reads the document class its root element names (here: Log).</summary>
        public static object FromXml(string xml, LiquidTechnologies.Runtime.SerializationContext context)
        {
            XElement root = XDocument.Parse(xml).Root;
            if (root.Name.LocalName != "Log")
                throw new LiquidTechnologies.Runtime.LtValidationException("Unexpected root element " + root.Name.LocalName);
            string time = (string)root.Attribute("SessionDateTime_UTC") ?? XmlValues.ValueOf(root.Element("SessionDateTime_UTC"));
            return new Log
            {
                SessionDateTime_UTC = time == null ? null :
                    new XmlDateTime(DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal))
            };
        }
    }
}
