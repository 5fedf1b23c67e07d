// Stand-in for Simbox.Client (the SimStore content and licence store, a cloud store): members FensaRel's scenario
// list calls (issue 10). Plain stand-in: the store has no scenario folder content of its own and no scenarios,
// the computer has no internet connection, and a file's product is unknown.
using System.Collections.Generic;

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
