// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding), CTG pattern classes only.
// Working replacement (logic): CtgPatterns, CtgPatternType, CtgPhase and CtgParam read and write their XML
// with FromXml/ToXml, and a written object reads back the same. Layout:
//   <CtgPatterns><Pattern Id=".." Type="FHR"><Description>..</Description><Param Id=".." Value=".."/>
//     <Phase MinDuration="30" MaxDuration="60"><Param Id="FhrBaseline" Value="140"/></Phase></Pattern></CtgPatterns>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public enum CtgPatternEnum { Combined, FHR, BV, UA }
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
