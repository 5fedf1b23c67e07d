// Stand-in for Zalrevel.ManikinCapabilitiesLib, the maker's XML binding of the manikin capabilities document.
// Working replacement (logic): the enumerations of manikins and platforms with their string conversions, and the
// document classes (groups, responses, sensors, events) read and written with System.Xml.Serialization.
// Members called by 003, 004 and 016 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LiquidTechnologies.Runtime;

namespace Zalrevel.ManikinCapabilitiesLib
{
    public static partial class Enumerations
    {
        /// <summary>Every manikin name the program's code uses (the document names them by these strings).</summary>
        public enum ManikinNameEnum
        {
            UnknownManikin,
            Unknown,
            UNKNOWN,
            NotInitialized,
            Default,
            NONE_THIS_ONE_HAS_NO_NAME_IN_TEXT_FILE,
            SimMomGroup,
            SimMan3G, Simman3G, SIMMAN3G, SIMMAN3G_PLUS, SIMMAN3G_TRAUMA, SIMMAN3G_MYSTIC, SIMMAN3G_ESSENTIAL, Simulator3G,
            SimMan, SimManRA, SimManBasic, SimManAdultMale, SimManAdultFemale, SimManChild, SimManInfant, SIMMAN_ALS,
            SimBaby, Simbaby, SIMBABY, SimBaby1, SimBaby2, SimBabyClassic,
            SimNewB, SIMNEWB, SimNewB2, SimNewB3G, SIMNEWB_CLASSIC, SimNewB_Preemie, Simnewb_G_LF07091U_Back,
            SimMom, SIMMOM, simMOM_New, SIMMOM_ADVANCED, SIMMOM_DARK_SKIN, SIMMOM_BLACK_SMALL, SIMMOM_BLACK_LIGHT_SKIN,
            SimMom_Ultrasound, SimMom_Ruth,
            SimJunior, SIMJUNIOR, JUNIORSIM, SimPad, SIM3GInf, SIM3GBH, GER_3G, PEDI_3G, IO_3G, BASICMANIKIN_3G,
            IOWoman, IOWomanBuddy, IOWomanDark, IOWomanLightest,
            MONIKA_MED, MONIKA_MED_K, MONIKA_MED_RH_K,
            Victoria, NetSim_MamaNatalie_Ultra, MamaAnne, ManikinMama, ManikinMama_Hardware, ManikinMama_Simulation,
            NOELLE_BIRTHING_SIMULATOR, UterusNewcollVP,
            MNN_ADULT, MNN_ADULT_300, MNN_ANNE, MNN_A_LITTLE_ANNE, MNN_CHESTKIT_FBF, MNN_KID_CPRD,
            MNN_SMARTBABY, MNN_SMARTBABY_100, MNN_SMARTBABY_0101_3,
            MEMO, Little_CPR, E_MAN, BLS_WIRELESS, BLS_LIGHT, AMBU_MAN_WIRELESS, AMBU_MAN_LIGHT,
            Ambu_JuniorBLS, Ambu_BabyBLS, Ambu_B_Zalrevel, AdultBLS, ALSadult, ALS_SIMULATOR, ALS, ACLS_Adult, AIRMAN,
            Newborn, Infant, Baby, LittleBaby, Lite, Resusci_Baby, ResusciSkillers, RespiratoryNeonate,
            RESUSCI_ANNE_SIMULATOR, RESUSCI_ANNE_QCPR, RESUSCI_ANNE_ADVANCED_SKILLTRAINER, Premature_Anne, PREMATURE_ANNE,
            NURSING_BABY, NURSING_ANNE_SIMULATOR, NURSING_ANNE,
            MEGACODE_KID, MEGACODE_KELLY_BASIC, MEGACODE_KELLY_ADVANCED,
            ManikinTCCC, ManikinTCCC_Hardware, ManikinSam, ManikinChester, ManikinChesterJunior,
            Susie, Suzy, Sound_Trainer, SOUNDS_TRAINER, SmartSimpleNewbornE5, SmartSimpleAdult, UniversalAdultLungCapability,
            LUCAS3, IAS, ECG_Trainer, BP_Trainer, CASUM, CASE_2015, CASE_2015_GERIATRIC_PELVIC_FLOOR, BabyAnneSimulator,
        }

        /// <summary>Platforms a capability query may name.</summary>
        public enum PlatformNameEnum
        {
            Unknown,
            None,
            ALL,
            AllPlatforms,
            Any,
            Win32,
            Mobile,
            StandAlone,
        }

        /// <summary>Names of all manikins, in declaration order.</summary>
        public static List<string> ManikinNameEnumNames()
        {
            return Enum.GetNames(typeof(ManikinNameEnum)).ToList();
        }

        /// <summary>The manikin of this exact name; any other string throws LtInvalidValueException (an ArgumentException).</summary>
        public static ManikinNameEnum ManikinNameEnumFromString(string name)
        {
            if (name == null || !Enum.IsDefined(typeof(ManikinNameEnum), name))
                throw new LiquidTechnologies.Runtime.LtInvalidValueException("Not a manikin name: " + name);
            return (ManikinNameEnum)Enum.Parse(typeof(ManikinNameEnum), name, false);
        }

        public static string ManikinNameEnumToString(ManikinNameEnum value)
        {
            return value.ToString();
        }
    }

    /// <summary>Root of a capabilities document: manikin groups, responses, sensors and events.</summary>
    [XmlRoot("ManikinCapabilities")]
    public partial class ManikinCapabilities
    {
        [XmlAttribute] public string DataVersion { get; set; }
        [XmlAttribute] public double AgeThresholdChild_Years { get; set; }
        [XmlAttribute] public double AgeThresholdAdult_Years { get; set; }
        [XmlAttribute] public double AgeThresholdGeriatric_Years { get; set; }

        [XmlElement("ManikinGroup")] public List<ManikinGroupType> ManikinGroupCol { get; set; } = new List<ManikinGroupType>();
        public ResponsesType Responses { get; set; }
        public SensorsType Sensors { get; set; }
        public EventsType Events { get; set; }

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(ManikinCapabilities));

        /// <summary>Strict read: an unknown element or attribute throws LtValidationException.</summary>
        public void FromXml(string xml)
        {
            FromXml(xml, new SerializationContext());
        }

        public void FromXml(string xml, SerializationContext context)
        {
            using (var reader = new StringReader(xml))
            {
                Read(XmlReader.Create(reader), context);
            }
        }

        public void FromXmlStream(Stream stream)
        {
            Read(XmlReader.Create(stream), new SerializationContext());
        }

        void Read(XmlReader reader, SerializationContext context)
        {
            var events = new XmlDeserializationEvents();
            if (!context.IgnoreUnknownAttributes)
            {
                events.OnUnknownAttribute = (s, e) => throw new LtValidationException("Unknown attribute " + e.Attr.Name + " at line " + e.LineNumber);
            }
            if (!context.IgnoreUnknownElements)
            {
                events.OnUnknownElement = (s, e) => throw new LtValidationException("Unknown element " + e.Element.Name + " at line " + e.LineNumber);
            }
            ManikinCapabilities read;
            try
            {
                read = (ManikinCapabilities)serializer.Deserialize(reader, events);
            }
            catch (InvalidOperationException e) when (e.InnerException is LtValidationException)
            {
                throw e.InnerException;
            }
            catch (InvalidOperationException e)
            {
                throw new LtValidationException(e.Message, e.InnerException ?? e);
            }
            DataVersion = read.DataVersion;
            AgeThresholdChild_Years = read.AgeThresholdChild_Years;
            AgeThresholdAdult_Years = read.AgeThresholdAdult_Years;
            AgeThresholdGeriatric_Years = read.AgeThresholdGeriatric_Years;
            ManikinGroupCol = read.ManikinGroupCol;
            Responses = read.Responses;
            Sensors = read.Sensors;
            Events = read.Events;
        }

        public string ToXml()
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                Write(writer);
            }
            return sb.ToString();
        }

        public void ToXmlFile(string fileName, bool includeDocHeader, Formatting formatting, Encoding encoding, EOLType eolType, SerializationContext context)
        {
            var settings = new XmlWriterSettings
            {
                Indent = formatting == Formatting.Indented,
                Encoding = encoding,
                OmitXmlDeclaration = !includeDocHeader,
                NewLineChars = eolType == EOLType.Windows ? "\r\n" : "\n",
            };
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                Write(writer);
            }
        }

        void Write(XmlWriter writer)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            serializer.Serialize(writer, this, ns);
        }

        /// <summary>A deep copy, made by writing and reading the document.</summary>
        public object Clone()
        {
            var copy = new ManikinCapabilities();
            copy.FromXml(ToXml());
            return copy;
        }
    }

    public partial class ManikinGroupType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Manikin")] public List<ManikinType> ManikinCol { get; set; } = new List<ManikinType>();
    }

    /// <summary>A list of manikin or group names.</summary>
    public partial class ManikinsType
    {
        [XmlElement("Manikin")] public List<ManikinType> ManikinCol { get; set; } = new List<ManikinType>();
    }

    public partial class ManikinType
    {
        [XmlAttribute] public string Name { get; set; }
    }

    public partial class ResponsesType
    {
        [XmlElement("Response")] public List<ResponseType> ResponseCol { get; set; } = new List<ResponseType>();
    }

    /// <summary>
    /// One response: where it is supported or optional, and its values. Optional attributes carry an IsValid flag
    /// that says whether the document set them.
    /// </summary>
    public partial class ResponseType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string DataType { get; set; }
        /// <summary>Id of the response whose value selects which Values apply.</summary>
        [XmlAttribute] public string DependsOn { get; set; }
        /// <summary>Id of the response that replaces this deprecated one.</summary>
        [XmlAttribute] public string ReplacedBy { get; set; }
        /// <summary>Name of the hardware feature group (SimulatorFeaturesEnum) that provides it where it is optional.</summary>
        [XmlAttribute] public string HwFeatureGroup { get; set; }

        [XmlAttribute] public bool CanBeSetRelative { get; set; }
        [XmlIgnore] public bool IsValidCanBeSetRelative { get; set; }
        [XmlIgnore] public bool CanBeSetRelativeSpecified { get => IsValidCanBeSetRelative; set => IsValidCanBeSetRelative = value; }

        [XmlAttribute("ReadOnly")] public bool readonly_ { get; set; }
        [XmlIgnore] public bool IsValidReadOnly { get; set; }
        [XmlIgnore] public bool readonly_Specified { get => IsValidReadOnly; set => IsValidReadOnly = value; }

        [XmlAttribute] public bool Action { get; set; }
        [XmlIgnore] public bool IsValidAction { get; set; }
        [XmlIgnore] public bool ActionSpecified { get => IsValidAction; set => IsValidAction = value; }

        [XmlAttribute] public double SignificantChange { get; set; }
        [XmlIgnore] public bool IsValidSignificantChange { get; set; }
        [XmlIgnore] public bool SignificantChangeSpecified { get => IsValidSignificantChange; set => IsValidSignificantChange = value; }

        [XmlAttribute] public int Decimals { get; set; }
        [XmlIgnore] public bool IsValidDecimals { get; set; }
        [XmlIgnore] public bool DecimalsSpecified { get => IsValidDecimals; set => IsValidDecimals = value; }

        public ManikinsType SupportedOn { get; set; }
        public ManikinsType NotSupportedOn { get; set; }
        public ManikinsType OptionalOn { get; set; }
        [XmlElement("Values")] public List<ValuesType> ValuesCol { get; set; } = new List<ValuesType>();
    }

    /// <summary>
    /// Allowed values of a response for the manikin or group named in Manikin (all when absent) while its
    /// dependency has DependencyValue (any when absent): a default, a Min..Max range and/or choices.
    /// </summary>
    public partial class ValuesType
    {
        [XmlAttribute] public string Manikin { get; set; }
        [XmlAttribute] public string DependencyValue { get; set; }
        [XmlAttribute] public string Default { get; set; }

        [XmlAttribute] public double Min { get; set; }
        [XmlIgnore] public bool IsValidMin { get; set; }
        [XmlIgnore] public bool MinSpecified { get => IsValidMin; set => IsValidMin = value; }

        [XmlAttribute] public double Max { get; set; }
        [XmlIgnore] public bool IsValidMax { get; set; }
        [XmlIgnore] public bool MaxSpecified { get => IsValidMax; set => IsValidMax = value; }

        [XmlElement("Choice")] public List<ChoiceType> ChoiceCol { get; set; } = new List<ChoiceType>();
    }

    /// <summary>One allowed value: its name and, for mapped choices, the value sent for it.</summary>
    public partial class ChoiceType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public partial class SensorsType
    {
        [XmlElement("Sensor")] public List<SensorType> SensorCol { get; set; } = new List<SensorType>();
    }

    public partial class SensorType
    {
        [XmlAttribute] public string Id { get; set; }
        public ManikinsType SupportedOn { get; set; }
        public ManikinsType NotSupportedOn { get; set; }
        public ManikinsType OptionalOn { get; set; }
    }

    public partial class EventsType
    {
        [XmlElement("Event")] public List<EventType> EventCol { get; set; } = new List<EventType>();
    }

    public partial class EventType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlElement("TriggeredAlsoBySensorId")] public List<string> TriggeredAlsoBySensorId { get; set; } = new List<string>();
    }
}

namespace Zalrevel.ManikinCapabilitiesLib.PureXml.Manikin
{
    /// <summary>
    /// The manikin codes a SimPad reports (014's ManikinTypeManager maps them to ManikinNameEnum). The
    /// numbers are the stand-in's own: 0 is no manikin, the codes follow from 1.
    /// </summary>
    public enum SimPadManikinType
    {
        NONE, P77, SIMBABY2, SIMNEWB2, ALS_SIM, MCK_BASIC, MCK_ADULT_MALE, MCK_ADULT_FEMALE, MCK_CHILD, MCK_INFANT, RA_SIM,
        SIM_JUNIOR, SIM_MOM, SIMMAN_ALS, ADV_SKILLTRAINER, SIM_NEW_B, SIM_NEW_B_ADV, BP_TRAINER, ECG_TRAINER, SOUNDS_TRAINER,
        PREMATURE_ANNE
    }
}

namespace Zalrevel.ManikinCapabilitiesLib.Util
{
    /// <summary>014 imports this namespace only; a namespace needs a type to exist in the assembly.</summary>
    internal static class NamespaceMarker
    {
    }
}
