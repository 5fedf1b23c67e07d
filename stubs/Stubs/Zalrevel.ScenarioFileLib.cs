// Stand-in for Zalrevel.ScenarioFileLib, the maker's scenario file library.
// Working replacement (logic): the response enumeration with its id conversions and the set-type enumeration,
// as far as 003, 004 and 016 call them. Other parts add their members to this partial class.
// For 014: the XML binding (with XmlSerializer) of the scenario's event views down to their single-value
// responses, and ScenarioInfo with its vital signs; elements the binding does not know are kept when a
// file is read and written again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        /// <summary>
        /// Responses by name. A member whose document id differs from its name carries the id in XmlEnum;
        /// Unknown stands for an id that has no member.
        /// </summary>
        public enum AllResponsesEnum
        {
            Unknown,
            [XmlEnum("Zalrevel.Response.Ecg.Rhythm")] Zalrevel_Response_Ecg_Rhythm,
            [XmlEnum("Zalrevel.Response.Ecg.IsAgonal")] Zalrevel_Response_Ecg_IsAgonal,
            [XmlEnum("Zalrevel.Response.Pregnant.DeliverInXContractions")] ZalrevelResponsePregnantDeliverInXContractions,
        }

        /// <summary>How a scenario sets a response.</summary>
        public enum SetTypeEnum
        {
            WriteProtect,
        }

        /// <summary>The member whose id (or name) is the given string; Unknown for any other string.</summary>
        public static AllResponsesEnum AllResponsesEnumFromString(string id)
        {
            foreach (FieldInfo field in typeof(AllResponsesEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var xmlEnum = field.GetCustomAttribute<XmlEnumAttribute>();
                if (id == (xmlEnum != null ? xmlEnum.Name : field.Name))
                {
                    return (AllResponsesEnum)field.GetValue(null);
                }
            }
            return AllResponsesEnum.Unknown;
        }

        public static string AllResponsesEnumToString(AllResponsesEnum value)
        {
            FieldInfo field = typeof(AllResponsesEnum).GetField(value.ToString());
            var xmlEnum = field?.GetCustomAttribute<XmlEnumAttribute>();
            return xmlEnum != null ? xmlEnum.Name : value.ToString();
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public class SingleValueResponseType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Value { get; set; }

        public object Clone()
        {
            return new SingleValueResponseType { Id = Id, Value = Value };
        }
    }

    public class SingleValueResponsesType
    {
        [XmlElement("SingleValueResponse")]
        public List<SingleValueResponseType> SingleValueResponseCol { get; set; } = new List<SingleValueResponseType>();
    }

    public class ResponsesType
    {
        public SingleValueResponsesType SingleValueResponses { get; set; }
    }

    public class EntryResponseType
    {
        public ResponsesType Responses { get; set; }
    }

    public class ExecutionElementType
    {
        [XmlAttribute] public int StorageId { get; set; }
        public EntryResponseType EntryResponse { get; set; }
    }

    public class FramesType
    {
        [XmlElement("ExecutionElement")]
        public List<ExecutionElementType> ExecutionElementCol { get; set; } = new List<ExecutionElementType>();
    }

    public class EventViewType
    {
        public FramesType Frames { get; set; }
    }

    public class EventViewsType
    {
        [XmlElement("EventView")]
        public List<EventViewType> EventViewCol { get; set; } = new List<EventViewType>();
    }

    [XmlRoot("Scenario")]
    public class ScenarioFile
    {
        public EventViewsType EventViews { get; set; }
        [XmlAnyElement] public XmlElement[] Other { get; set; }

        public void FromXmlFile(string path)
        {
            ScenarioFile read = XmlBinding.Read<ScenarioFile>(path);
            EventViews = read.EventViews;
            Other = read.Other;
        }
    }

    [XmlRoot("ScenarioInfo")]
    public class ScenarioInfo
    {
        public SingleValueResponsesType VitalSigns { get; set; }
        [XmlAnyElement] public XmlElement[] Other { get; set; }

        public void FromXmlFile(string path)
        {
            ScenarioInfo read = XmlBinding.Read<ScenarioInfo>(path);
            VitalSigns = read.VitalSigns;
            Other = read.Other;
        }

        public void ToXmlFile(string path)
        {
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(ScenarioInfo)).Serialize(writer, this);
        }
    }

    internal static class XmlBinding
    {
        internal static T Read<T>(string path)
        {
            using (var reader = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
