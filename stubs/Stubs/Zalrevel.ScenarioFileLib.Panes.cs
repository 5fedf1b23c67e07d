// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding): the types FensaRel's
// session and scenario panes read (issue 10). Working replacement (logic): XML data classes bound with
// XmlSerializer; Zalrevel.ScenarioFile.ClassFactory creates them from a package's XML text.
using System.Xml.Serialization;

namespace Zalrevel.ScenarioFileLib
{
    /// <summary>A text that the session language translates; its text is the element's content.</summary>
    public class TranslatableStringType
    {
        [XmlText] public string PrimitiveValue { get; set; }
    }

    /// <summary>The patient of a scenario package (the patient file).</summary>
    public partial class ScenarioPatient
    {
        public string Name { get; set; }
        public double Age { get; set; }
        public string AgeUnit { get; set; }
        public double Weight { get; set; }
        public string WeightUnit { get; set; }
        public double Height { get; set; }
        public string HeightUnit { get; set; }
        public string Sex { get; set; }
        public TranslatableStringType LearnerBrief { get; set; }

        public bool ShowAgeInLearnerBrief { get; set; }
        public bool ShowWeightInLearnerBrief { get; set; }
        public bool ShowHeightInLearnerBrief { get; set; }
        public bool ShowSexInLearnerBrief { get; set; }
        public bool ShowNameInLearnerBrief { get; set; }
        public bool ShowPictureInLearnerBrief { get; set; }
        [XmlIgnore] public bool ShowAgeInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowWeightInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowHeightInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowSexInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowNameInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowPictureInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool IsValidShowAgeInLearnerBrief => ShowAgeInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowWeightInLearnerBrief => ShowWeightInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowHeightInLearnerBrief => ShowHeightInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowSexInLearnerBrief => ShowSexInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowNameInLearnerBrief => ShowNameInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowPictureInLearnerBrief => ShowPictureInLearnerBriefSpecified;
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public partial class SingleValueResponseType
    {
        /// <summary>The value the response sets (the Value attribute).</summary>
        [XmlIgnore] public string NewValue { get => Value; set => Value = value; }
        [XmlAttribute] public Enumerations.SetTypeEnum SetType { get; set; }
    }

    public class ExitResponseType
    {
        public ResponsesType Responses { get; set; }
    }

    public partial class ExecutionElementType
    {
        public TranslatableStringType DisplayName { get; set; }
        public ExitResponseType ExitResponse { get; set; }
    }

    /// <summary>The execution elements of one handler of an events view.</summary>
    public class HandlerExecutionElementsType
    {
        [XmlElement("ExecutionElement")]
        public System.Collections.Generic.List<ExecutionElementType> ExecutionElementCol { get; set; } = new System.Collections.Generic.List<ExecutionElementType>();
    }

    public class HandlersType
    {
        [XmlElement("Handler")]
        public System.Collections.Generic.List<HandlerExecutionElementsType> HandlerCol { get; set; } = new System.Collections.Generic.List<HandlerExecutionElementsType>();
    }

    public partial class EventViewType
    {
        public TranslatableStringType DisplayName { get; set; }
        public HandlersType Handlers { get; set; }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public class InputDialogButtonsType
    {
        [XmlElement("Text")] public System.Collections.Generic.List<string> TextCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class ReporterRoleIdsType
    {
        [XmlElement("ReporterRoleId")] public System.Collections.Generic.List<uint> ReporterRoleIdCol { get; set; } = new System.Collections.Generic.List<uint>();
    }

    /// <summary>
    /// A dialog the running scenario shows to the instructor (and/or the patient monitor):
    /// <c>&lt;InputDialog DialogName=".." ShowOnInstructorClient="true"&gt;&lt;Title&gt;..&lt;/Title&gt;&lt;Content&gt;..&lt;/Content&gt;
    /// &lt;Buttons&gt;&lt;Text&gt;OK&lt;/Text&gt;&lt;/Buttons&gt;&lt;/InputDialog&gt;</c>.
    /// </summary>
    [XmlRoot("InputDialog")]
    public class InputDialogType
    {
        [XmlAttribute] public string DialogName { get; set; }
        [XmlAttribute] public bool AllowMultipleRegistrators { get; set; }
        [XmlAttribute] public bool ContentIsHtml { get; set; }
        [XmlAttribute] public bool ShowOnPM { get; set; }
        [XmlAttribute] public bool ShowOnInstructorClient { get; set; }
        [XmlAttribute] public bool UseTextInput { get; set; }
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        [XmlIgnore] public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlAttribute] public string MediaFileName { get; set; }
        [XmlIgnore] public bool IsValidMediaFileName => MediaFileName != null;
        [XmlAttribute] public uint MediaHeight { get; set; }
        [XmlIgnore] public bool MediaHeightSpecified { get; set; }
        [XmlIgnore] public bool IsValidMediaHeight => MediaHeightSpecified;
        [XmlAttribute] public uint MediaWidth { get; set; }
        [XmlIgnore] public bool MediaWidthSpecified { get; set; }
        [XmlIgnore] public bool IsValidMediaWidth => MediaWidthSpecified;
        [XmlAttribute] public bool PauseWhileShown { get; set; }
        [XmlIgnore] public bool PauseWhileShownSpecified { get; set; }
        [XmlIgnore] public bool IsValidPauseWhileShown => PauseWhileShownSpecified;
        public TranslatableStringType Title { get; set; }
        public TranslatableStringType Content { get; set; }
        public InputDialogButtonsType Buttons { get; set; }
        public ReporterRoleIdsType ReporterRoleIds { get; set; }

        public void FromXml(string xml)
        {
            InputDialogType read;
            using (var reader = new System.IO.StringReader(xml))
                read = (InputDialogType)new XmlSerializer(typeof(InputDialogType)).Deserialize(reader);
            foreach (var p in typeof(InputDialogType).GetProperties())
                if (p.CanWrite)
                    p.SetValue(this, p.GetValue(read));
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public class NamesType
    {
        [XmlElement("Name")] public System.Collections.Generic.List<string> NameCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class LearningObjectivesType
    {
        [XmlElement("LearningObjective")] public System.Collections.Generic.List<TranslatableStringType> LearningObjectiveCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class ZalrevelEquipmentType
    {
        [XmlElement("ZalrevelEquipmentNeeded")] public System.Collections.Generic.List<string> ZalrevelEquipmentNeededCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class EquipmentCheckListType
    {
        [XmlElement("EquipmentNeeded")] public System.Collections.Generic.List<TranslatableStringType> EquipmentNeededCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class UsedRolesType
    {
        [XmlElement("Role")] public System.Collections.Generic.List<TranslatableStringType> RoleCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class ReporterRoleType
    {
        public TranslatableStringType Name { get; set; }
    }

    public class ReporterRolesType
    {
        [XmlElement("ReporterRole")] public System.Collections.Generic.List<ReporterRoleType> ReporterRoleCol { get; set; } = new System.Collections.Generic.List<ReporterRoleType>();
    }

    /// <summary>
    /// The scenario information the scenario panes read. These elements are read from the document's other
    /// elements (Other), so that reading and writing the document (ToXmlFile) keeps them as they were.
    /// </summary>
    public partial class ScenarioInfo
    {
        static readonly System.Collections.Generic.Dictionary<string, XmlSerializer> serializers = new System.Collections.Generic.Dictionary<string, XmlSerializer>();

        System.Xml.XmlElement Element(string name)
        {
            if (Other != null)
                foreach (System.Xml.XmlElement e in Other)
                    if (e.LocalName == name)
                        return e;
            return null;
        }

        string Text(string name) => Element(name)?.InnerText;

        T Read<T>(string name) where T : class
        {
            System.Xml.XmlElement e = Element(name);
            if (e == null)
                return null;
            XmlSerializer s;
            lock (serializers)
                if (!serializers.TryGetValue(typeof(T).FullName + "/" + name, out s))
                    serializers[typeof(T).FullName + "/" + name] = s = new XmlSerializer(typeof(T), new XmlRootAttribute(name));
            return (T)s.Deserialize(new System.Xml.XmlNodeReader(e));
        }

        [XmlIgnore] public string TargetedManikin => Text("TargetedManikin") ?? "";
        [XmlIgnore] public NamesType AllowedManikins => Read<NamesType>("AllowedManikins");
        [XmlIgnore] public string ScenarioType => Text("ScenarioType") ?? "";
        [XmlIgnore] public TranslatableStringType ShortDescription => Read<TranslatableStringType>("ShortDescription");
        [XmlIgnore] public LearningObjectivesType LearningObjectives => Read<LearningObjectivesType>("LearningObjectives");
        [XmlIgnore] public SingleValueResponsesType Configurations => Read<SingleValueResponsesType>("Configurations");
        [XmlIgnore] public ZalrevelEquipmentType ZalrevelEquipment => Read<ZalrevelEquipmentType>("ZalrevelEquipment");
        [XmlIgnore] public EquipmentCheckListType EquipmentCheckList => Read<EquipmentCheckListType>("EquipmentCheckList");
        [XmlIgnore] public UsedRolesType UsedRoles => Read<UsedRolesType>("UsedRoles");
        [XmlIgnore] public ReporterRolesType ReporterRoles => Read<ReporterRolesType>("ReporterRoles");
        [XmlIgnore] public int MinimumExecuterVersion => int.TryParse(Text("MinimumExecuterVersion"), out int v) ? v : 0;
        [XmlIgnore] public bool IsValidEstimatedMinutesToRun => Element("EstimatedMinutesToRun") != null;
        [XmlIgnore] public string EstimatedMinutesToRun => Text("EstimatedMinutesToRun");
        [XmlIgnore] public string EditorVersion => Text("EditorVersion");
        [XmlIgnore] public bool IsValidAuthor => Element("Author") != null;
        [XmlIgnore] public string Author => Text("Author");
        [XmlIgnore] public bool IsValidVersion => Element("Version") != null;
        [XmlIgnore] public string Version => Text("Version");
        [XmlIgnore] public string DefaultLanguage => Text("DefaultLanguage");
        [XmlIgnore] public System.Collections.Generic.List<string> AlternativeLanguageCol
        {
            get
            {
                var languages = new System.Collections.Generic.List<string>();
                if (Other != null)
                    foreach (System.Xml.XmlElement e in Other)
                        if (e.LocalName == "AlternativeLanguage")
                            languages.Add(e.InnerText);
                return languages;
            }
        }
    }

    public partial class ScenarioPatient
    {
        public string PictureFile { get; set; }
    }
}
