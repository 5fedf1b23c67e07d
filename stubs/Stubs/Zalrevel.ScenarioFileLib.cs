// Stand-in for Zalrevel.ScenarioFileLib, the XML data binding of scenario files: working replacement
// (logic, with XmlSerializer). Only the types and members 014 uses: the scenario's event views down
// to their single-value responses, and ScenarioInfo with its vital signs. Elements this binding does
// not know are kept when a file is read and written again.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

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
