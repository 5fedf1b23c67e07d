// Stand-in for NetClientLib (the simulator link): members FensaRel's session and scenario panes call
// (issue 10). Plain stand-in (server): the choices of a user-defined variable are kept in memory by name; a
// test sets a variable and its choices with SetUserDefinedVariable as the running scenario would.
using System;
using System.Collections.Generic;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        private readonly Dictionary<string, string[]> userDefinedVariableChoices = new Dictionary<string, string[]>(StringComparer.Ordinal);

        /// <summary>Sets a user-defined variable of the running scenario, with its choices.</summary>
        public void SetUserDefinedVariable(string name, string value, params string[] choices)
        {
            SetUserDefinedVariableValue(name, value);
            userDefinedVariableChoices[name] = choices;
        }

        public string[] GetUserDefinedVariableChoices(string name)
        {
            string[] choices;
            return userDefinedVariableChoices.TryGetValue(name, out choices) ? choices : new string[0];
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>Log elements changed by the instructor (graded), by id: the XML last sent.</summary>
        public readonly Dictionary<int, string> ChangedLogElements = new Dictionary<int, string>();

        public void changeLogElement(int id, string logElementXml)
        {
            ChangedLogElements[id] = logElementXml;
        }
    }
}

namespace NetClientLib
{
    /// <summary>Reports the end of a file transfer: the file, the caller's data and whether it succeeded.</summary>
    public delegate void FileTransferCompleted(string file, object data, bool success);

    public partial class NetClientManager
    {
        /// <summary>Uploads a file to the session folder of the server and reports the outcome.</summary>
        public void uploadFile(string localPath, string remotePath, FileTransferCompleted completed, object data)
        {
            completed?.Invoke(localPath, data, uploadFileAndWait(localPath, remotePath));
        }

        /// <summary>Downloads a file of the session folder and reports the outcome.</summary>
        public void downloadFile(string remotePath, string localPath, FileTransferCompleted completed, object data)
        {
            completed?.Invoke(localPath, data, downloadFileAndWait(remotePath, localPath));
        }

        /// <summary>
        /// The files of the server under a folder ("{Session}" is the session folder, so "{Session}..\X" is the
        /// server's X) whose names match the pattern, by path relative to the server root.
        /// </summary>
        public string[] getFilesInDirectory(string folder, bool recursive, string pattern)
        {
            string root = folder.Replace("{Session}..\\", "").Replace("{Session}", "CurrentSession").TrimEnd('\\') + "\\";
            var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var found = new List<string>();
            foreach (string file in serverFiles.Keys)
            {
                string f = file.Replace('/', '\\');
                if (!f.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    continue;
                string rest = f.Substring(root.Length);
                if ((recursive || !rest.Contains("\\")) && regex.IsMatch(System.IO.Path.GetFileName(rest)))
                    found.Add(file);
            }
            return found.ToArray();
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>The patient cases of the simulator's patient library, as a test puts them there.</summary>
        public readonly List<NetRpcLib.PatientDescription> PatientLibrary = new List<NetRpcLib.PatientDescription>();

        public NetRpcLib.PatientDescription[] getPatients()
        {
            return PatientLibrary.ToArray();
        }
    }
}

namespace NetClientLib
{
    /// <summary>
    /// The patient states of the running theme, kept by the server stand-in in their order: a state is created
    /// with a new id (from 1), updated, moved, deleted, made active, or set to wait for shocks.
    /// </summary>
    public partial class NetClientManager
    {
        private readonly List<NetRpcLib.ExtendedStateInfo> themeStates = new List<NetRpcLib.ExtendedStateInfo>();
        private int lastStateId;

        public NetRpcLib.StateInfo[] GetAvailableStates()
        {
            lock (themeStates)
                return themeStates.ConvertAll(s => new NetRpcLib.StateInfo { id = s.id, displayName = s.displayName, description = s.description, isActive = s.isActive }).ToArray();
        }

        /// <summary>The state of this id with its values; null when there is none.</summary>
        public NetRpcLib.ExtendedStateInfo GetResponsesInState(int id)
        {
            lock (themeStates)
                return themeStates.Find(s => s.id == id);
        }

        /// <summary>Adds an empty state of this name; its id (0 when the server is not reached).</summary>
        public int CreateState(string name, string language)
        {
            if (!ServerConnectionOk)
                return 0;
            lock (themeStates)
            {
                var state = new NetRpcLib.ExtendedStateInfo { id = ++lastStateId, displayName = name, description = "" };
                themeStates.Add(state);
                return state.id;
            }
        }

        public void UpdateState(NetRpcLib.ExtendedStateInfo state, string language)
        {
            lock (themeStates)
            {
                int index = themeStates.FindIndex(s => s.id == state.id);
                if (index >= 0)
                    themeStates[index] = state;
            }
        }

        public void DeleteState(int id)
        {
            lock (themeStates)
                themeStates.RemoveAll(s => s.id == id);
        }

        /// <summary>Moves the state to this position of the list (0 is the initial state).</summary>
        public void MoveState(int id, int index)
        {
            lock (themeStates)
            {
                var state = themeStates.Find(s => s.id == id);
                if (state == null)
                    return;
                themeStates.Remove(state);
                themeStates.Insert(Math.Max(0, Math.Min(index, themeStates.Count)), state);
            }
        }

        /// <summary>Makes the state the active one, reached over the transition time with the given curve.</summary>
        public void SetActiveState(int id, int transitionSeconds, string transitionType)
        {
            lock (themeStates)
                foreach (var state in themeStates)
                    state.isActive = state.id == id;
        }

        public void SetWaitingForShocksState(int id, int nrShocks, int shockThreshold)
        {
            lock (themeStates)
            {
                var state = themeStates.Find(s => s.id == id);
                if (state == null)
                    return;
                state.defaultNrShocksToEnterState = nrShocks;
                state.defaultShockThreshold = shockThreshold;
            }
        }
    }
}
