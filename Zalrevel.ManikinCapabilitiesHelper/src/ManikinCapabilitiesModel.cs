using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ManikinCapabilitiesHelperCsNet;
using Zalrevel.ManikinCapabilitiesLib;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// Answers what a manikin can do from a capabilities document: which responses and sensors it supports or
    /// has as options, and which values a response takes on it. get() and Instance share one model built from
    /// the embedded default document. The platform arguments do not narrow any answer, since the document has
    /// no per-platform entries.
    /// </summary>
    public class ManikinCapabilitiesModel
    {
        /// <summary>Gives the value the given dependency has where the asked value is used.</summary>
        public delegate string GetDependencyValueDelegate(AllResponsesEnum dependency);

        const string EMBEDDED_DOCUMENT = "Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilities.xml";

        static ManikinCapabilitiesModel instance;

        /// <summary>
        /// Hardware feature groups of the connected simulator; null while every optional part counts as present.
        /// </summary>
        List<SimulatorFeaturesEnum> availableFeatureGroups;

        public ManikinCapabilities Capabilities { get; }

        public double AgeThresholdGeriatric_Years => Capabilities.AgeThresholdGeriatric_Years;
        public double AgeThresholdAdult_Years => Capabilities.AgeThresholdAdult_Years;
        public double AgeThresholdChild_Years => Capabilities.AgeThresholdChild_Years;

        /// <summary>The model of the embedded default document.</summary>
        public ManikinCapabilitiesModel()
            : this(ReadEmbedded())
        {
        }

        public ManikinCapabilitiesModel(ManikinCapabilities capabilities)
        {
            Capabilities = capabilities;
        }

        /// <summary>The shared model; built on first use, without locking.</summary>
        public static ManikinCapabilitiesModel get()
        {
            if (instance == null)
                instance = new ManikinCapabilitiesModel();
            return instance;
        }

        public static ManikinCapabilitiesModel Instance => get();

        static ManikinCapabilities ReadEmbedded()
        {
            var capabilities = new ManikinCapabilities();
            using (var stream = typeof(ManikinCapabilitiesModel).Assembly.GetManifestResourceStream(EMBEDDED_DOCUMENT))
            {
                capabilities.FromXmlStream(stream);
            }
            return capabilities;
        }

        #region Groups

        /// <summary>Members of the named group; null when the document has no such group.</summary>
        public List<ManikinNameEnum> GetGroup(string groupName)
        {
            var group = Capabilities.ManikinGroupCol.FirstOrDefault(g => g.Name == groupName);
            if (group == null)
                return null;

            var members = new List<ManikinNameEnum>();
            foreach (var m in group.ManikinCol)
            {
                if (Enum.TryParse(m.Name, false, out ManikinNameEnum manikin))
                    members.Add(manikin);
            }
            return members;
        }

        /// <summary>True when the name is the manikin's own or that of a group holding it.</summary>
        public bool ManikinSameOrInGroup(ManikinNameEnum manikin, string name)
        {
            if (name == ManikinNameEnumToString(manikin))
                return true;
            var group = GetGroup(name);
            return group != null && group.Contains(manikin);
        }

        /// <summary>Group names, larger groups first; groups of equal size keep the document's order.</summary>
        public List<string> GetSortedGroups()
        {
            return Capabilities.ManikinGroupCol.OrderByDescending(g => GetGroup(g.Name).Count).Select(g => g.Name).ToList();
        }

        #endregion

        #region Support

        public List<ResponseType> GetAllFeatures()
        {
            return Capabilities.Responses?.ResponseCol ?? new List<ResponseType>();
        }

        public List<SensorType> GetAllSensors()
        {
            return Capabilities.Sensors?.SensorCol ?? new List<SensorType>();
        }

        ResponseType FindResponse(AllResponsesEnum response)
        {
            string id = AllResponsesEnumToString(response);
            return GetAllFeatures().FirstOrDefault(r => r.Id == id);
        }

        SensorType FindSensor(string sensorId)
        {
            return GetAllSensors().FirstOrDefault(s => s.Id == sensorId);
        }

        bool InList(ManikinsType list, ManikinNameEnum manikin)
        {
            return list != null && list.ManikinCol.Any(m => ManikinSameOrInGroup(manikin, m.Name));
        }

        /// <summary>
        /// Supported where SupportedOn names the manikin (or is absent, meaning all), unless NotSupportedOn names it.
        /// </summary>
        bool IsSupported(ManikinsType supportedOn, ManikinsType notSupportedOn, ManikinNameEnum manikin)
        {
            return (supportedOn == null || InList(supportedOn, manikin)) && !InList(notSupportedOn, manikin);
        }

        /// <summary>
        /// True when the manikin supports the response and, where the response is optional on it, the simulator
        /// has the hardware feature group that provides it.
        /// </summary>
        public bool HasFeature(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            var r = FindResponse(response);
            if (r == null || !IsSupported(r.SupportedOn, r.NotSupportedOn, manikin))
                return false;
            if (!InList(r.OptionalOn, manikin) || availableFeatureGroups == null)
                return true;
            return Enum.TryParse(r.HwFeatureGroup, out SimulatorFeaturesEnum feature) && availableFeatureGroups.Contains(feature);
        }

        /// <summary>True when the response needs optional hardware on this manikin.</summary>
        public bool IsParameterOptional(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            var r = FindResponse(response);
            return r != null && InList(r.OptionalOn, manikin);
        }

        public bool IsSensorCompatible(string sensorId, PlatformNameEnum platform, ManikinNameEnum manikin)
        {
            var s = FindSensor(sensorId);
            return s != null && IsSupported(s.SupportedOn, s.NotSupportedOn, manikin);
        }

        public bool IsSensorOptional(string sensorId, ManikinNameEnum manikin)
        {
            var s = FindSensor(sensorId);
            return s != null && InList(s.OptionalOn, manikin);
        }

        public bool IsActionResponse(AllResponsesEnum response)
        {
            var r = FindResponse(response);
            return r != null && r.IsValidAction && r.Action;
        }

        /// <summary>The ReadOnly the document gives the response; null when it gives none.</summary>
        public bool? GetReadOnly(AllResponsesEnum response)
        {
            var r = FindResponse(response);
            return r != null && r.IsValidReadOnly ? r.readonly_ : (bool?)null;
        }

        /// <summary>
        /// The data type of the response ("Integer", "Double", "Bool" ...); isValid is false for a response the
        /// document lacks. Data types are not set per manikin, so isOverride is always false.
        /// </summary>
        public string GetDataType(AllResponsesEnum response, ManikinNameEnum manikin, out bool isValid, out bool isOverride)
        {
            var r = FindResponse(response);
            isValid = r != null;
            isOverride = false;
            return r?.DataType;
        }

        /// <summary>Replaces a deprecated response by the one the document names in its ReplacedBy.</summary>
        public void ReplaceDeprecatedResponses(ref AllResponsesEnum response, ref string value)
        {
            var r = FindResponse(response);
            if (r != null && !string.IsNullOrEmpty(r.ReplacedBy))
                response = AllResponsesEnumFromString(r.ReplacedBy);
        }

        #endregion

        #region Values

        /// <summary>The response whose value selects this one's values; Unknown when there is none.</summary>
        public AllResponsesEnum GetDependency(AllResponsesEnum response)
        {
            var r = FindResponse(response);
            return r == null || string.IsNullOrEmpty(r.DependsOn) ? AllResponsesEnum.Unknown : AllResponsesEnumFromString(r.DependsOn);
        }

        /// <summary>
        /// The first Values entry of the response that fits the manikin (by name or group) and the dependency's
        /// value. That value is dependencyValue when given, else what getDependency answers, else the dependency's
        /// default on this manikin.
        /// </summary>
        ValuesType FindValues(ResponseType r, ManikinNameEnum manikin, GetDependencyValueDelegate getDependency, string dependencyValue)
        {
            if (r == null)
                return null;
            if (dependencyValue == null && !string.IsNullOrEmpty(r.DependsOn))
            {
                var dependency = AllResponsesEnumFromString(r.DependsOn);
                dependencyValue = getDependency != null ? getDependency(dependency) : GetDefaultValue(dependency, manikin);
            }
            return r.ValuesCol.FirstOrDefault(v =>
                (v.Manikin == null || ManikinSameOrInGroup(manikin, v.Manikin)) &&
                (v.DependencyValue == null || v.DependencyValue == dependencyValue));
        }

        public string GetDefaultValue(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return FindValues(FindResponse(response), manikin, null, null)?.Default;
        }

        public List<string> GetChoices(AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return GetChoices(response, manikin, null);
        }

        public List<string> GetChoices(AllResponsesEnum response, ManikinNameEnum manikin, GetDependencyValueDelegate getDependency)
        {
            string defaultValue;
            return GetChoices(response, false, out defaultValue, PlatformNameEnum.Unknown, manikin, getDependency);
        }

        /// <summary>
        /// The choice names of the response on this manikin (their mapped values when mappedValues is set), empty
        /// when it has no enumeration; defaultValue is the default of the same Values entry.
        /// </summary>
        public List<string> GetChoices(AllResponsesEnum response, bool mappedValues, out string defaultValue, PlatformNameEnum platform, ManikinNameEnum manikin, GetDependencyValueDelegate getDependency = null)
        {
            var values = FindValues(FindResponse(response), manikin, getDependency, null);
            defaultValue = values?.Default;
            if (values == null)
                return new List<string>();
            return values.ChoiceCol.Select(c => mappedValues ? c.Value ?? c.Name : c.Name).ToList();
        }

        /// <summary>
        /// The choices of the response on this manikin that name members of the given enum, as its values.
        /// </summary>
        public List<object> GetEnumChoices(Type enumType, AllResponsesEnum response, ManikinNameEnum manikin)
        {
            return GetChoices(response, manikin).Where(c => Enum.IsDefined(enumType, c)).Select(c => Enum.Parse(enumType, c)).ToList();
        }

        /// <summary>The choices of the response on this manikin; defaultValue is their default.</summary>
        public IEnumMap GetEnumMap(AllResponsesEnum response, out string defaultValue, ManikinNameEnum manikin)
        {
            var values = FindValues(FindResponse(response), manikin, null, null);
            defaultValue = values?.Default;
            var choices = values == null ? new List<ChoiceItem>() : values.ChoiceCol.Select(c => new ChoiceItem { Name = c.Name, Value = c.Value ?? c.Name }).ToList();
            return new EnumMap(choices);
        }

        public ResponseRange GetRange(AllResponsesEnum response, PlatformNameEnum platform, ManikinNameEnum manikin, GetDependencyValueDelegate getDependency = null)
        {
            string propValue;
            return GetRange(response, platform, manikin, getDependency, null, out propValue);
        }

        /// <summary>
        /// The Min..Max range of the response on this manikin, or null when its values have no range.
        /// propValue is the default of those values either way, so a response without a range still gives it.
        /// </summary>
        public ResponseRange GetRange(AllResponsesEnum response, PlatformNameEnum platform, ManikinNameEnum manikin, GetDependencyValueDelegate getDependency, string dependencyValue, out string propValue)
        {
            var r = FindResponse(response);
            var values = FindValues(r, manikin, getDependency, dependencyValue);
            propValue = values?.Default;
            if (values == null || !values.IsValidMin || !values.IsValidMax)
                return null;
            return new ResponseRange
            {
                Min = values.Min,
                Max = values.Max,
                Default = values.Default != null ? double.Parse(values.Default, CultureInfo.InvariantCulture) : values.Min,
                Decimals = r.IsValidDecimals ? r.Decimals : 0,
            };
        }

        /// <summary>
        /// Whether a scenario value can be used on this manikin: the response must be supported there, a value of
        /// an enumeration must be one of its choices (by name or mapped value) and a number must lie in its range.
        /// A compatible value of a response that is optional on the manikin gives CompatibleButOptional.
        /// </summary>
        public CompatibilityStatusEnum IsCompatible(AllResponsesEnum response, PlatformNameEnum platform, ManikinNameEnum manikin, SetTypeEnum setType, string value, GetDependencyValueDelegate getDependency)
        {
            var r = FindResponse(response);
            if (r == null || !IsSupported(r.SupportedOn, r.NotSupportedOn, manikin))
                return CompatibilityStatusEnum.FeatureNotSupported;

            var values = FindValues(r, manikin, getDependency, null);
            if (values != null && values.ChoiceCol.Count > 0 && !values.ChoiceCol.Any(c => c.Name == value || c.Value == value))
                return CompatibilityStatusEnum.ValueNotAllowed;

            double number;
            if (values != null && values.IsValidMin && values.IsValidMax && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number)
                && (number < values.Min || number > values.Max))
                return CompatibilityStatusEnum.ValueOutOfRange;

            return InList(r.OptionalOn, manikin) ? CompatibilityStatusEnum.CompatibleButOptional : CompatibilityStatusEnum.Compatible;
        }

        #endregion

        #region Hardware feature groups

        /// <summary>
        /// Takes the hardware feature groups the connected simulator reports; names that are no
        /// SimulatorFeaturesEnum member are skipped. Optional responses need their group from then on.
        /// </summary>
        public void SetAvailableFeatureGroups(List<string> featureGroups, ManikinNameEnum manikin)
        {
            availableFeatureGroups = new List<SimulatorFeaturesEnum>();
            foreach (var name in featureGroups)
            {
                if (Enum.TryParse(name, out SimulatorFeaturesEnum feature))
                    availableFeatureGroups.Add(feature);
            }
        }

        /// <summary>Every optional part counts as present again, as for a virtual simulator.</summary>
        public void SetAllOptionalsAvailable()
        {
            availableFeatureGroups = null;
        }

        /// <summary>The simulator's feature groups; all of them (NotDefined aside) while every optional counts as present.</summary>
        public List<SimulatorFeaturesEnum> GetHwFeatureGroups()
        {
            if (availableFeatureGroups != null)
                return new List<SimulatorFeaturesEnum>(availableFeatureGroups);
            return Enum.GetValues(typeof(SimulatorFeaturesEnum)).Cast<SimulatorFeaturesEnum>().Where(f => f != SimulatorFeaturesEnum.NotDefined).ToList();
        }

        public bool HasHwFeatureGroup(SimulatorFeaturesEnum featureGroup)
        {
            return GetHwFeatureGroups().Contains(featureGroup);
        }

        #endregion

        /// <summary>
        /// Unit of each response's value for the session resources (014), read off the suffix of its id:
        /// "Zalrevel.Response.Ecg.HeartRate_bpm" gives "bpm". Ids without a suffix have no entry.
        /// </summary>
        public IDictionary<string, string> GetResponseValueUnits()
        {
            var units = new Dictionary<string, string>();
            foreach (ResponseType response in GetAllFeatures())
            {
                int underscore = response.Id == null ? -1 : response.Id.LastIndexOf('_');
                if (underscore > response.Id?.LastIndexOf('.'))
                    units[response.Id] = response.Id.Substring(underscore + 1);
            }
            return units;
        }
    }
}
