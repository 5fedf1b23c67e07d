// Stand-in for Zalrevel.ScenarioFile, the maker's factory that turns a scenario-package XML text into the
// Zalrevel.ScenarioFileLib object its root element names. Working replacement (logic): FromXml reads the
// root element's name and deserializes the text into the ScenarioFileLib class of that name (XmlSerializer).
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using LiquidTechnologies.Runtime;

namespace Zalrevel.ScenarioFile
{
    public static class ClassFactory
    {
        /// <summary>The document object for the root element of <paramref name="xml"/>.</summary>
        public static object FromXml(string xml, SerializationContext context)
        {
            string root = XElement.Parse(xml).Name.LocalName;
            Type type = typeof(Zalrevel.ScenarioFileLib.ScenarioPatient).Assembly.GetType("Zalrevel.ScenarioFileLib." + root);
            if (type == null)
                throw new LtValidationException("Unknown document element " + root);
            using (var reader = new StringReader(xml))
                return new XmlSerializer(type, new XmlRootAttribute(root)).Deserialize(reader);
        }
    }
}
