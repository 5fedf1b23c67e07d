// Stand-in for Zalrevel.UnifiedLogLib, the maker's session-log XML binding: the members only the instructor
// program (012) calls. Working replacement (logic): reads the CPR event list (CPREvents.xml), the CPR guideline
// settings (CPRGuidelines.xml) and the session time of a session log (EventLog.xml) from XML. Elements carry their
// values as a Type/Value attribute or as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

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
