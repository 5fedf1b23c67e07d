// Stand-in for NetRpcLib (the simulator link's remote-call data classes): the patient-state classes FensaRel's
// theme view reads and writes, and the patient cases of the scenario list (issue 10). Plain stand-in (server
// data): fields only.
namespace NetRpcLib
{
    /// <summary>One response value a patient state sets.</summary>
    public class ParameterSettingInfo
    {
        public string parameterEnumName;
        public string value;
        public int setDelaySeconds;
        public int setTrendDurationSeconds;
        public string setTrendTypeEnumName;
        public string setTypeEnumName;
    }

    /// <summary>A patient state of a theme with everything it starts.</summary>
    public class ExtendedStateInfo
    {
        public int id;
        public string displayName;
        public string description;
        public bool isActive;
        public bool useInOnTheFly;
        public int transitionTime;
        public string transitionTypeEnum;
        public int defaultNrShocksToEnterState;
        public int defaultShockThreshold;
        public bool setAllOtherParamsToDefault;
        public ParameterSettingInfo[] paramsWithValues = new ParameterSettingInfo[0];
        public string[] mediaShown = new string[0];
        public string[] vocalSoundsPlayed = new string[0];
        public string[] trendsStarted = new string[0];
        public string[] handlersStarted = new string[0];
    }

    /// <summary>A patient case of the simulator's patient library.</summary>
    public class PatientDescription
    {
        public string id;
        public string name;
        public string shortDescription;
        public string group;
        public string licenseDescription;
        public string binaryFileName;
        public string introduction;
        public string generalLearningObjectives;
        public string specificLearningObjectives;
    }

    /// <summary>A patient state of the running theme, as the state list shows it.</summary>
    public class StateInfo
    {
        public int id;
        public string displayName;
        public string description;
        public bool isActive;
    }
}
