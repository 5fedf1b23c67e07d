// Stand-in for Simbox.Client (the maker's SimStore content-store client). Plain stand-in (store): no file
// is a SimStore scenario and nothing is licensed, unless a test registers a scenario in SimStoreScenarios.
using System.Collections.Generic;

namespace Simbox.Client
{
    public enum Result
    {
        Ok,
        NotLicensed
    }

    public static class SimboxManager
    {
        /// <summary>Set up by a test: path of a licensed SimStore scenario and its stored comment.</summary>
        public static readonly Dictionary<string, string> SimStoreScenarios = new Dictionary<string, string>();

        public static bool IsSimStoreScenario(string path)
        {
            return path != null && SimStoreScenarios.ContainsKey(path);
        }

        public static Result LoadCommentDirect(string path, out string comment)
        {
            if (path != null && SimStoreScenarios.TryGetValue(path, out comment))
                return Result.Ok;
            comment = "";
            return Result.NotLicensed;
        }
    }
}
