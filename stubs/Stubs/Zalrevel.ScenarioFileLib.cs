// Stand-in for Zalrevel.ScenarioFileLib, the maker's scenario file library.
// Working replacement (logic): the response enumeration with its id conversions and the set-type enumeration,
// as far as 003, 004 and 016 call them. Other parts add their members to this partial class.
using System;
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
