// Stand-in for Zalrevel.ScenarioFileLib, the maker's scenario file library.
// Working replacement (logic): the response enumeration with its id conversions and the set-type enumeration,
// as far as 003, 004 and 016 call them. Other parts add their members to this partial class.
// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding), CTG pattern classes only.
// Working replacement (logic): CtgPatterns, CtgPatternType, CtgPhase and CtgParam read and write their XML
// with FromXml/ToXml, and a written object reads back the same. Layout:
//   <CtgPatterns><Pattern Id=".." Type="FHR"><Description>..</Description><Param Id=".." Value=".."/>
//     <Phase MinDuration="30" MaxDuration="60"><Param Id="FhrBaseline" Value="140"/></Phase></Pattern></CtgPatterns>
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using System;

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public enum CtgPatternEnum { Combined, FHR, BV, UA }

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

    public class CtgParam
    {
        public string Id { get; set; }
        public string PrimitiveValue { get; set; }

        internal XElement ToElement()
        {
            return new XElement("Param", new XAttribute("Id", Id ?? ""), new XAttribute("Value", PrimitiveValue ?? ""));
        }

        internal void Read(XElement e)
        {
            Id = (string)e.Attribute("Id");
            PrimitiveValue = (string)e.Attribute("Value");
        }
    }

    public class CtgPhase
    {
        public int MinDuration { get; set; }
        public int MaxDuration { get; set; }
        public List<CtgParam> ParamCol { get; } = new List<CtgParam>();

        public string ToXml() { return ToElement().ToString(); }

        internal XElement ToElement()
        {
            return new XElement("Phase",
                new XAttribute("MinDuration", MinDuration.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("MaxDuration", MaxDuration.ToString(CultureInfo.InvariantCulture)),
                ParamCol.Select(p => p.ToElement()));
        }

        internal void Read(XElement e)
        {
            MinDuration = int.Parse((string)e.Attribute("MinDuration") ?? "0", CultureInfo.InvariantCulture);
            MaxDuration = int.Parse((string)e.Attribute("MaxDuration") ?? "0", CultureInfo.InvariantCulture);
            ParamCol.Clear();
            foreach (var p in e.Elements("Param"))
            {
                var param = new CtgParam();
                param.Read(p);
                ParamCol.Add(param);
            }
        }
    }

    public class CtgPatternType
    {
        readonly string _elementName;

        public CtgPatternType() : this("Pattern") { }
        public CtgPatternType(string elementName) { _elementName = elementName; }

        public string Id { get; set; }
        public string Description { get; set; }
        public bool IsValidDescription { get; set; }
        public Enumerations.CtgPatternEnum Type { get; set; }
        public List<CtgParam> ParamCol { get; } = new List<CtgParam>();
        public List<CtgPhase> PhaseCol { get; } = new List<CtgPhase>();

        public string ToXml() { return ToElement().ToString(); }
        public void FromXml(string xml) { Read(XElement.Parse(xml)); }

        internal XElement ToElement()
        {
            return new XElement(_elementName,
                new XAttribute("Id", Id ?? ""),
                new XAttribute("Type", Type.ToString()),
                IsValidDescription ? new XElement("Description", Description ?? "") : null,
                ParamCol.Select(p => p.ToElement()),
                PhaseCol.Select(p => p.ToElement()));
        }

        internal void Read(XElement e)
        {
            Id = (string)e.Attribute("Id");
            string type = (string)e.Attribute("Type");
            Type = type == null ? default(Enumerations.CtgPatternEnum)
                : (Enumerations.CtgPatternEnum)Enum.Parse(typeof(Enumerations.CtgPatternEnum), type);
            var description = e.Element("Description");
            IsValidDescription = description != null;
            Description = description?.Value;
            ParamCol.Clear();
            foreach (var p in e.Elements("Param"))
            {
                var param = new CtgParam();
                param.Read(p);
                ParamCol.Add(param);
            }
            PhaseCol.Clear();
            foreach (var p in e.Elements("Phase"))
            {
                var phase = new CtgPhase();
                phase.Read(p);
                PhaseCol.Add(phase);
            }
        }
    }

    public class CtgPatterns
    {
        public List<CtgPatternType> PatternCol { get; } = new List<CtgPatternType>();

        public string ToXml()
        {
            return new XElement("CtgPatterns", PatternCol.Select(p => p.ToElement())).ToString();
        }

        public void FromXml(string xml)
        {
            PatternCol.Clear();
            foreach (var e in XElement.Parse(xml).Elements())
            {
                var pattern = new CtgPatternType(e.Name.LocalName);
                pattern.Read(e);
                PatternCol.Add(pattern);
            }
        }
    }
}
