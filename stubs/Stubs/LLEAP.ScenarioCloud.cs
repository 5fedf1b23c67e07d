// Stand-in for LLEAP.ScenarioCloud, the maker's cloud scenario store (login, sync, licences, downloaded content):
// a plain stand-in for the cloud. Nobody is logged in and no scenario is licensed unless a test's own call licenses
// it (AddLicense); no content is synchronised, so the store knows only the scenarios a test adds with
// AddLocalScenario, as a sync would have left them. The manager is also the licence checker for patient cases.
// Working replacement (logic) for the local content: each scenario has a folder under ContentFolder named by
// its id, holding its files and SupportMaterial.json, which ScenarioSupportMaterial reads (Newtonsoft.Json).
// Texts in that file are objects by culture ({"en": "..", "de-DE": ".."}); a block text is a list of blocks
// ({"style": "h3"|"normal", "listItem": "bullet", "children": [{"text": ".."}]}).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Input;
using LLEAP.ScenarioCloud.API_Dataformat;
using Newtonsoft.Json;

namespace LLEAP.ScenarioCloud
{
    /// <summary>The plain delegate command FensaRel's blood-tank window borrows from this library.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { execute(parameter); }
    }

    public class ScenarioCloudManager : Simbox.Client.ILicenseChecker
    {
        static readonly ScenarioCloudManager instance = new ScenarioCloudManager();

        public static ScenarioCloudManager Get() => instance;

        readonly List<ScenarioSimplified> localScenarios = new List<ScenarioSimplified>();
        readonly HashSet<string> licensed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Licenses a scenario id, scenario file or patient case, as a bought subscription would (a test's own call).</summary>
        public void AddLicense(string scenarioIdOrFile)
        {
            licensed.Add(scenarioIdOrFile);
        }

        /// <summary>The cloud cannot be reached: nobody is logged in.</summary>
        public bool IsLoggedIn => false;

        public bool _SyncInProgress { get; private set; }

        public bool StartedApplicationFromScenarioCloud { get; set; }

        public DateTime LastSynched { get; private set; }

        public LoginData _LoginData { get; } = new LoginData();

        public string GetUserDisplayName() => _LoginData.SignInName;

        public void UpdateLoginInformationAndSubscription(bool refresh)
        {
        }

        /// <summary>The login window cannot reach the cloud, so the user stays logged out.</summary>
        public void Login()
        {
        }

        /// <summary>The login panel would be placed in the given panel; the cloud is not reachable, so only loaded is told.</summary>
        public void AttachLoginUIToPanel(object panel, Action<object> loggedIn, Action loaded)
        {
            loaded?.Invoke();
        }

        /// <summary>Reminder windows appear only for a logged-in user.</summary>
        public void CheckNagWindows(Action<Action<int>, Action> syncWithProgress)
        {
        }

        /// <summary>There is nothing to fetch: the sync reports completion at once.</summary>
        public void Sync(Action<SyncProgress> progress)
        {
            _SyncInProgress = true;
            progress?.Invoke(new SyncProgress { TotalProgressPercent = 100 });
            _SyncInProgress = false;
            LastSynched = DateTime.Now;
        }

        public void ReloadLocalData()
        {
        }

        /// <summary>Scenarios an organisation forces on this computer: none.</summary>
        public List<string> GetForcedScenarioFiles() => new List<string>();

        /// <summary>The collections of the logged-in user: none, as nobody is logged in.</summary>
        public CollectionList GetCollections() => new CollectionList();

        /// <summary>The downloaded scenario file of a cloud scenario, or null when it is not downloaded.</summary>
        public string FindScenarioFile(ScenarioSimplified scenario)
        {
            string folder = _ContentManager.GetScenarioFolder(scenario);
            if (!Directory.Exists(folder))
                return null;
            return Directory.GetFiles(folder, "*.scx").FirstOrDefault();
        }

        /// <summary>The patient case id a cloud scenario file starts: none here.</summary>
        public string FindPatientByFile(string scenarioFile) => null;

        public bool IsLicenseValidForScenario(ScenarioSimplified scenario) => scenario != null && licensed.Contains(scenario._id);

        /// <summary>Licence checker for patient cases and scenario files: only what a test licensed.</summary>
        public bool IsLicenseValid(string fileOrId) => fileOrId != null && licensed.Contains(fileOrId);

        /// <summary>The downloaded content on this computer.</summary>
        public ContentManager _ContentManager { get; } = new ContentManager();

        /// <summary>Makes a downloaded scenario known, as a finished sync would.</summary>
        public void AddLocalScenario(ScenarioSimplified scenario)
        {
            localScenarios.Add(scenario);
        }

        /// <summary>The downloaded scenario whose folder holds the scenario file at path; null for any other file.</summary>
        public ScenarioSimplified FindScenarioByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string folder = Path.GetFullPath(Path.GetDirectoryName(path));
            return localScenarios.FirstOrDefault(s => string.Equals(Path.GetFullPath(_ContentManager.GetScenarioFolder(s)), folder, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class LoginData
    {
        public string SignInName { get; set; }
    }

    public class SyncProgress
    {
        public int TotalProgressPercent { get; set; }
    }

    public class CollectionList
    {
        public List<CollectionSimplified> Collections { get; } = new List<CollectionSimplified>();
    }

    /// <summary>Where downloaded scenarios and their support material lie.</summary>
    public class ContentManager
    {
        public string ContentFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ScenarioCloud", "Content");

        public string GetScenarioFolder(ScenarioSimplified scenario) => Path.Combine(ContentFolder, scenario._id);

        public string GetScenarioFile(ScenarioSimplified scenario, string fileName) => Path.Combine(GetScenarioFolder(scenario), fileName);

        public string GetSupportMaterialFilename(ScenarioSimplified scenario) => GetScenarioFile(scenario, "SupportMaterial.json");
    }

    public static class Log
    {
        public static void Info(string message)
        {
            Trace.WriteLine("INFO " + message);
        }

        public static void Error(string message, string details)
        {
            Trace.WriteLine("ERROR " + message + ": " + details);
        }

    }
}

namespace LLEAP.ScenarioCloud.API_Dataformat
{
    /// <summary>A collection (bought package) of cloud scenarios.</summary>
    public class CollectionSimplified
    {
        public string _id { get; set; }
        public string name { get; set; }
        public List<ScenarioSimplified> scenarios { get; set; } = new List<ScenarioSimplified>();
    }

    /// <summary>A scenario of a cloud collection as the store lists it.</summary>
    public class ScenarioSimplified
    {
        public string _id { get; set; }
        public LocalString name { get; set; }
        /// <summary>End of the subscription that gives the scenario; null when it does not end.</summary>
        public string scenarioEndDate { get; set; }
        /// <summary>Days left until scenarioEndDate (negative once it has passed).</summary>
        public int noOfDays { get; set; }
        /// <summary>Set when a newer version of the scenario replaces this one.</summary>
        public string latestVersion { get; set; }
    }

    /// <summary>A text in several languages.</summary>
    public class LocalString : Dictionary<string, string>
    {
        /// <summary>The text of the culture, else of its language, else English, else the first; null when empty.</summary>
        public string getLanguageString(string culture) => LanguageLookup.Find(this, culture);
    }

    /// <summary>A block text in several languages.</summary>
    public class LocalBlockContent : Dictionary<string, List<LocalBlockItemList>>
    {
        public List<LocalBlockItemList> getLanguageItem(string culture) => LanguageLookup.Find(this, culture);
    }

    static class LanguageLookup
    {
        internal static T Find<T>(Dictionary<string, T> texts, string culture) where T : class
        {
            T text;
            if (culture != null && texts.TryGetValue(culture, out text)) return text;
            string language = culture?.Split('-')[0];
            if (language != null && texts.TryGetValue(language, out text)) return text;
            if (texts.TryGetValue("en", out text)) return text;
            return texts.Values.FirstOrDefault();
        }
    }

    public class BlockSpan
    {
        public string text { get; set; }
    }

    /// <summary>One block of a text: a heading, a paragraph or a list item.</summary>
    public class LocalBlockItemList
    {
        public string style { get; set; }
        public string listItem { get; set; }
        public List<BlockSpan> children { get; set; } = new List<BlockSpan>();

        public void ToHTML(ScenarioSimplified scenario, StringBuilder html)
        {
            string text = WebUtility.HtmlEncode(string.Concat(children.Select(c => c.text)));
            string tag = listItem != null ? "li" : style != null && style.Length == 2 && style[0] == 'h' ? style : "p";
            html.Append('<').Append(tag).Append('>').Append(text).Append("</").Append(tag).Append('>');
        }
    }

    public class MinMax
    {
        public int min { get; set; }
        public int max { get; set; }
    }

    public class CoDeveloper
    {
        public string logo { get; set; }
    }

    public class SupportMaterialNamedIcon
    {
        public LocalString name { get; set; }
        public string iconURL { get; set; }
        public string link { get; set; }
    }

    public class Asset
    {
        [JsonProperty("_ref")] public string _ref { get; set; }
    }

    public class AssetReference
    {
        public Asset asset { get; set; }
    }

    public class FileWithChecksum
    {
        public string name { get; set; }
        public AssetReference checksumFile { get; set; }
    }

    public class ProgressionAttachment
    {
        public string title { get; set; }
        public AssetReference file { get; set; }
    }

    public class ValueWithUnit
    {
        public double age { get; set; }
        public double weight { get; set; }
        public double height { get; set; }
        public double temperature { get; set; }
        public string unit { get; set; }
    }

    public class PatientOverview
    {
        public string name { get; set; }
        public AssetReference patientPicture { get; set; }
        public ValueWithUnit age { get; set; }
        public ValueWithUnit weight { get; set; }
        public ValueWithUnit height { get; set; }
        public ValueWithUnit temperature { get; set; }
        public string race { get; set; }
        public string gender { get; set; }
        public string religion { get; set; }
        public string majorSupport { get; set; }
        public string allergies { get; set; }
        public string immunizations { get; set; }
        public int heartRate { get; set; }
        public string bloodPressure { get; set; }
        public string spO2 { get; set; }
        public string heartRhythm { get; set; }
        public int respirationRate { get; set; }
    }

    /// <summary>The support material of one scenario.</summary>
    public class ScenarioSupportMaterialInformation
    {
        public LocalString name { get; set; }
        public LocalString subtitle { get; set; }
        public CoDeveloper coDevOne { get; set; }
        public MinMax simulationTime { get; set; }
        public MinMax debriefingTime { get; set; }
        public LocalString level { get; set; }
        public string patientType { get; set; }
        public LocalString targetGroups { get; set; }
        public LocalString location { get; set; }
        public LocalBlockContent summary { get; set; }
        public LocalBlockContent learningObjectives { get; set; }
        public LocalBlockContent educationalInformation { get; set; }
        public LocalBlockContent furtherReading { get; set; }
        public LocalBlockContent participants { get; set; }
        public LocalBlockContent equipmentList { get; set; }
        public LocalBlockContent preparationAndSetup { get; set; }
        public LocalBlockContent roleInformation { get; set; }
        public List<SupportMaterialNamedIcon> additionalSimulationEquipment { get; set; }
        public List<SupportMaterialNamedIcon> simulationDevices { get; set; }
        public List<SupportMaterialNamedIcon> simulationModes { get; set; }
        public PatientOverview patientOverview { get; set; }
        public List<FileWithChecksum> guidedReflectionAttachments { get; set; }
        public LocalString scenarioProgressionImageTitle { get; set; }
        public string scenarioProgressionImage { get; set; }
        public List<ProgressionAttachment> scenarioProgressionAttachments { get; set; }
    }

    public class ScenarioSupportMaterial
    {
        public ScenarioSupportMaterialInformation scenario { get; set; }

        public static ScenarioSupportMaterial CreateFromJSON(string path)
        {
            return JsonConvert.DeserializeObject<ScenarioSupportMaterial>(File.ReadAllText(path));
        }
    }
}
