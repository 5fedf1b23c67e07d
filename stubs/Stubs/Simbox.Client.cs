// Stand-in for Simbox.Client, the client of the SimStore content and licence store (a cloud store):
// plain stand-in. The store holds no content and no licences: no file is a SimStore scenario and no
// scenario or patient case is licensed, unless a test's own call registers a SimStore scenario (with
// its comment) or a patient case.
// Stand-in for Simbox.Client (the SimStore content and licence store, a cloud store): members FensaRel's scenario
// list calls. Plain stand-in: the store has no scenario folder content of its own and no scenarios,
// the computer has no internet connection, and a file's product is unknown.
using System.Collections.Generic;

namespace Simbox.Client
{
    /// <summary>The answer of a store call. Ok and Success are one value under two names.</summary>
    public enum Result
    {
        Ok = 0,
        Success = Ok,
        NotLicensed,
        NoLicense
    }

    /// <summary>Another licence source asked when the store has no licence.</summary>
    public interface ILicenseChecker
    {
        bool IsLicenseValid(string fileOrId);
    }

    public class PatientCaseInfo
    {
        public string id;
        public string guid;
    }

    public static partial class SimboxManager
    {
        /// <summary>Set up by a test: path of a SimStore scenario and its stored comment.</summary>
        public static readonly Dictionary<string, string> SimStoreScenarios = new Dictionary<string, string>();

        private static readonly Dictionary<string, PatientCaseInfo> patientCases = new Dictionary<string, PatientCaseInfo>();
        private static readonly HashSet<string> licensedPatientCases = new HashSet<string>();

        /// <summary>Puts a patient case into the store, licensed or not.</summary>
        public static void RegisterPatientCase(PatientCaseInfo info, bool licensed)
        {
            patientCases[info.id] = info;
            if (licensed)
                licensedPatientCases.Add(info.id);
        }

        public static bool IsSimStoreScenario(string file)
        {
            return file != null && SimStoreScenarios.ContainsKey(file);
        }

        public static Result CheckLicense(string file)
        {
            return Result.NoLicense;
        }

        public static bool CheckPatientCaseLicense(string patientId)
        {
            return patientId != null && licensedPatientCases.Contains(patientId);
        }

        public static PatientCaseInfo GetPatientCase(string patientId)
        {
            PatientCaseInfo info;
            return patientId != null && patientCases.TryGetValue(patientId, out info) ? info : null;
        }

        public static Result LoadCommentDirect(string file, out string comment)
        {
            if (file != null && SimStoreScenarios.TryGetValue(file, out comment))
                return Result.Ok;
            comment = "";
            return Result.NotLicensed;
        }
    }
}

namespace Simbox.Client
{
    /// <summary>A SimStore scenario on this computer.</summary>
    public class SimStoreScenarioInfo
    {
        public string name;
        public string group;
        public string scenarioFilenameOnDisk;
    }

    public static partial class SimboxManager
    {
        /// <summary>Where SimStore scenarios are unpacked.</summary>
        public static string ScenarioFolder { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SimStoreScenarios");

        public static List<SimStoreScenarioInfo> GetScenarios() => new List<SimStoreScenarioInfo>();

        /// <summary>The manikin a SimStore scenario is made for: unknown.</summary>
        public static string GetProductName(string file) => "";
    }

    public static class NetworkConnectivity
    {
        public static bool IsConnectedToInternet(int timeoutMilliseconds) => false;
    }
}
