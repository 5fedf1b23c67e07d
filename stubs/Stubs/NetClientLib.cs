// Stand-in for NetClientLib, the client side of the simulator link (a device/server link): plain
// stand-in. It keeps an in-memory server: one parameter store keyed by parameter name, shared by
// every mirror of that name (so one client's write reaches the listeners every other client added),
// and a file area for uploads and downloads. Starting a scenario, theme or patient succeeds when its
// file (or patient) is known to the server and makes the caller master with a new simulation id, a clock
// ("seconds") from 0 and the session log emptied, leaves debriefing and raises "Session Ready For Start".
// A started scenario or a theme switched to sets "SAPS_ScenarioName" to its file name (a restart to the
// started scenario's), a started patient clears it; a new session's name is set before it is announced.
// The server answers what a client writes or triggers: "Start Simulation" sets "Started Simulation" (a new
// session clears it and waits paused) and clears the pause flag ("Pause Simulation"), a triggered pause sets it; "seconds" (and
// "centiSeconds") count up once a second while a started session is neither paused nor in debriefing;
// "Go to Debriefing" triggered while true writes the session log as EventLog.xml
// (<Log SessionDateTime_UTC=".."><Entry>..</Entry></Log>) in the session folder of the file area, names it
// in "SAPS_CollectedDebriefFiles" and raises "SAPS_debriefFilesReady"; a reset-servo request
// ("ResetSimulatorServo" 1) is reported done (2). "SAPS preset selection" starts at 0 (no airway preset).
// Stand-in for NetClientLib (more of it: the trend call the CTG value editor makes; plain stand-in of the simulator
// link). The in-memory server runs no trends: the request is only traced.
// Stand-in for NetClientLib (more of the simulator link): the value names of the server's enum parameters
// (e.g. "breathingDirection": none, inhaling, exhaling). Plain stand-in (server): the server declares the
// names, so the stand-in knows those a caller declares; any other value reads as its number.
// Stand-in for NetClientLib (more of the simulator link): the events view the server holds, and the events
// and drugs the events panel reports. Plain stand-in (server): the view is the text the server was given
// (none until then), reports go to the same SessionLog as eventOccurred's, and no RFID tag is read.
// Stand-in for NetClientLib (more of the simulator link): composite events sent to the session log. Plain
// stand-in (server): the entries go to the same SessionLog as eventOccurred's.
// Stand-in for NetClientLib (the simulator link): members FensaRel's session and scenario panes call.
// Plain stand-in (server): the choices of a user-defined variable are kept in memory by name; a
// test sets a variable and its choices with SetUserDefinedVariable as the running scenario would.
// Stand-in for NetClientLib (more of the simulator link): the parameter kinds of the events view's server
// parameters. Plain stand-in (server): the in-memory store keys a parameter by name only, so each is a DOC.
// Stand-in for NetClientLib (client side of the simulator link, a device/server link): the members only the
// instructor program (012) calls, beside NetClientLib.cs. Plain stand-in over the same in-memory server. The
// partial class extends NetClientManager in NetClientLib.cs (declared partial when the two files are combined).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NetParamLibCS;
using System.Diagnostics;
using NetRpcLib;
using NetDataLib;
using NetFileLib.Wcf.Client;
using NetRpcLib.Wcf;
using Scenario = Zalrevel.ScenarioFileLib;

namespace NetClientLib
{
    /// <summary>The connection handed to ConnectionObtained.</summary>
    public interface INetClient
    {
    }

    public class ParameterMaker
    {
        private static readonly ParameterMaker instance = new ParameterMaker();

        public static ParameterMaker sGet()
        {
            return instance;
        }

        public ParameterDoc createServerMirrorParameter(string paramListName, string paramName, ParameterType paramType)
        {
            return new ServerMirrorParameter(ServerParameterStore.Entry(paramName));
        }

        public ParameterDoc createServerMirrorParameter(string paramListName, string paramName, ParameterType paramType, SendBehavior sendBehavior)
        {
            return new ServerMirrorParameter(ServerParameterStore.Entry(paramName));
        }

        /// <summary>The form with numeric type codes (ParameterTypes.UMA_*) and a numeric behaviour.</summary>
        public ParameterDoc createServerMirrorParameter(string paramListName, string paramName, int paramType, int sendBehavior)
        {
            return new ServerMirrorParameter(ServerParameterStore.Entry(paramName));
        }
    }

    /// <summary>The shared server values, one entry per parameter name.</summary>
    internal static class ServerParameterStore
    {
        internal class ParameterEntry
        {
            public string Name;
            public object Value;
            public readonly List<PropertyChangedEventHandler> Listeners = new List<PropertyChangedEventHandler>();
        }

        private static readonly Dictionary<string, ParameterEntry> entries = new Dictionary<string, ParameterEntry>
        {
            { "SAPS preset selection", new ParameterEntry { Name = "SAPS preset selection", Value = 0 } }
        };

        internal static ParameterEntry Entry(string name)
        {
            lock (entries)
            {
                ParameterEntry entry;
                if (!entries.TryGetValue(name, out entry))
                {
                    entry = new ParameterEntry { Name = name };
                    entries.Add(name, entry);
                }
                return entry;
            }
        }

        internal static T Get<T>(string name)
        {
            return Convert<T>(Entry(name).Value);
        }

        internal static T Convert<T>(object value)
        {
            if (value is T)
                return (T)value;
            try
            {
                if (value != null)
                    return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }

        /// <summary>Stores the value; on a change every listener of the name is raised.</summary>
        internal static void Set(ParameterEntry entry, object value, object sender)
        {
            PropertyChangedEventHandler[] listeners;
            lock (entry)
            {
                if (Equals(entry.Value, value))
                    return;
                entry.Value = value;
                listeners = entry.Listeners.ToArray();
            }
            Raise(listeners, sender, entry.Name);
        }

        internal static void Raise(PropertyChangedEventHandler[] listeners, object sender, string name)
        {
            foreach (PropertyChangedEventHandler listener in listeners)
                listener(sender, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>One mirror of a server parameter; it can be used as any of the parameter types.</summary>
    internal partial class ServerMirrorParameter : ParameterDocValue<bool>, ParameterDocValue<int>, ParameterDocValue<string>,
        ParameterDocValue<double>, ParameterDocEventBool, ParameterVariableInteger, ParameterVariableDouble, ParameterVariableEnum
    {
        private readonly ServerParameterStore.ParameterEntry entry;

        internal ServerMirrorParameter(ServerParameterStore.ParameterEntry entry)
        {
            this.entry = entry;
        }

        public string Name { get { return entry.Name; } }

        private T Get<T>() { return ServerParameterStore.Convert<T>(entry.Value); }
        private void Set(object value) { ServerParameterStore.Set(entry, value, this); NetClientManager.sGet().Answer(entry.Name, false); }

        private void AddListener(PropertyChangedEventHandler listener)
        {
            if (listener == null) return;
            lock (entry) { entry.Listeners.Add(listener); }
        }

        private void RemoveListener(PropertyChangedEventHandler listener)
        {
            lock (entry) { entry.Listeners.Remove(listener); }
        }

        bool ParameterDocValue<bool>.paramValue { get { return Get<bool>(); } set { Set(value); } }
        int ParameterDocValue<int>.paramValue { get { return Get<int>(); } set { Set(value); } }
        string ParameterDocValue<string>.paramValue { get { return Get<string>(); } set { Set(value); } }
        double ParameterDocValue<double>.paramValue { get { return Get<double>(); } set { Set(value); } }
        bool ParameterDocEventBool.paramValue { get { return Get<bool>(); } set { Set(value); } }
        int ParameterVariableInteger.paramValue { get { return Get<int>(); } set { Set(value); } }
        double ParameterVariableDouble.paramValue { get { return Get<double>(); } set { Set(value); } }
        int ParameterVariableEnum.paramValue { get { return Get<int>(); } set { Set(value); } }

        public void AddValueListener(PropertyChangedEventHandler listener) { AddListener(listener); }
        public void RemoveValueListener(PropertyChangedEventHandler listener) { RemoveListener(listener); }
        public void AddEventListener(PropertyChangedEventHandler listener) { AddListener(listener); }
        public void RemoveEventListener(PropertyChangedEventHandler listener) { RemoveListener(listener); }

        /// <summary>The simulator link never changes the enabled state here, so these are never raised.</summary>
        public void AddEnabledListener(PropertyChangedEventHandler listener) { }

        public void TriggerEvent(object sender, EventArgs args)
        {
            PropertyChangedEventHandler[] listeners;
            lock (entry) { listeners = entry.Listeners.ToArray(); }
            ServerParameterStore.Raise(listeners, this, entry.Name);
            NetClientManager.sGet().Answer(entry.Name, true);
        }

        public string GetNameByIntValue(int value)
        {
            return EnumValueName(entry.Name, value);
        }
    }

    /// <summary>The session and file calls of the link, served by the in-memory server.</summary>
    public partial class NetClientManager : INetClient
    {
        private static readonly NetClientManager instance = new NetClientManager();

        public static NetClientManager sGet()
        {
            return instance;
        }

        private readonly Dictionary<string, byte[]> serverFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> patients = new List<string>();

        /// <summary>Whether the link to the server is up (set by a test to take it down).</summary>
        public bool ServerConnectionOk = true;

        /// <summary>The hardware features the connected simulator reports; none by default.</summary>
        public string[] SupportedHWFeatures = null;

        /// <summary>The last device report: run id, host, manufacturer, model, serial, uuid.</summary>
        public string[] LastReportedInstructorDevice;

        public int PreparedSessions;

        /// <summary>Makes a patient case known to the server, as its patient library would.</summary>
        public void AddServerPatient(string patientId)
        {
            patients.Add(patientId);
        }

        public bool HasServerFile(string remotePath)
        {
            return serverFiles.ContainsKey(remotePath);
        }

        public bool isServerConnectionOk()
        {
            return ServerConnectionOk;
        }

        public string getServerAddress()
        {
            return ServerConnectionOk ? "localhost" : null;
        }

        public void prepareForNewSession()
        {
            PreparedSessions++;
        }

        public void clearProfileCaches()
        {
        }

        public bool uploadFileAndWait(string localPath, string remotePath)
        {
            if (!ServerConnectionOk || !File.Exists(localPath))
                return false;
            serverFiles[remotePath] = File.ReadAllBytes(localPath);
            return true;
        }

        public bool downloadFileAndWait(string remotePath, string localPath)
        {
            byte[] data;
            if (!ServerConnectionOk || !serverFiles.TryGetValue(remotePath, out data))
                return false;
            File.WriteAllBytes(localPath, data);
            return true;
        }

        /// <summary>0 started, 1 failed: the scenario must have been uploaded to CurrentSession.</summary>
        public int startScenario(string scenarioFileName, string userId, string profile, string masterId)
        {
            if (!ServerConnectionOk || !serverFiles.ContainsKey(Path.Combine("CurrentSession", scenarioFileName)))
                return 1;
            Set("SAPS_ScenarioName", startedScenario = scenarioFileName);
            BeginSimulation(masterId);
            return 0;
        }

        /// <summary>The file name of the started scenario, which a restart runs again.</summary>
        private string startedScenario = "";

        public int switchTheme(string themeFileName)
        {
            if (!ServerConnectionOk || !serverFiles.ContainsKey(Path.Combine("CurrentSession", themeFileName)))
                return 1;
            Set("SAPS_ScenarioName", themeFileName);
            return 0;
        }

        public void restartScenario(string userId, string masterId)
        {
            Set("SAPS_ScenarioName", startedScenario);
            BeginSimulation(masterId);
        }

        public void startPatient(string patientId, string profile, string masterId)
        {
            if (patients.Contains(patientId))
            {
                Set("SAPS_ScenarioName", "");
                BeginSimulation(masterId);
            }
        }

        public void restartPatient(string masterId)
        {
            BeginSimulation(masterId);
        }

        private void BeginSimulation(string masterId)
        {
            Set("simulationID", getSimulationID() + 1);
            Set("seconds", 0);
            Set("centiSeconds", 0);
            Set("Started Simulation", false);
            Set("Pause Simulation", true);
            lock (SessionLog) SessionLog.Clear();
            sessionBegun = DateTime.UtcNow;
            clock = clock ?? new System.Threading.Timer(o => {
                if (ServerParameterStore.Get<bool>("Started Simulation") && !ServerParameterStore.Get<bool>("Pause Simulation") && !ServerParameterStore.Get<bool>("Go to Debriefing"))
                { Set("centiSeconds", ServerParameterStore.Get<int>("centiSeconds") + 100); Set("seconds", ServerParameterStore.Get<int>("seconds") + 1); } }, null, 1000, 1000);
            Set("Go to Debriefing", false);
            Set("SAPS_masterId", masterId);
            Trigger("Session Ready For Start");
        }

        private System.Threading.Timer clock;
        private DateTime sessionBegun;

        private void Set(string name, object value)
        {
            ServerParameterStore.Set(ServerParameterStore.Entry(name), value, this);
        }

        private void Trigger(string name)
        {
            new ServerMirrorParameter(ServerParameterStore.Entry(name)).TriggerEvent(this, null);
        }

        /// <summary>The server's answer to a value a client wrote (triggered false) or an event it triggered.</summary>
        internal void Answer(string name, bool triggered)
        {
            if (triggered && (name == "Start Simulation" || name == "Pause Simulation"))
            {
                if (name == "Start Simulation") Set("Started Simulation", true);
                Set("Pause Simulation", name == "Pause Simulation");
            }
            else if (!triggered && name == "ResetSimulatorServo" && ServerParameterStore.Get<int>(name) == 1)
                Set(name, 2);
            else if (triggered && name == "Go to Debriefing" && ServerParameterStore.Get<bool>(name))
            {
                lock (SessionLog)
                    serverFiles[Path.Combine("CurrentSession", "EventLog.xml")] = System.Text.Encoding.UTF8.GetBytes(new System.Xml.Linq.XElement("Log",
                        new System.Xml.Linq.XAttribute("SessionDateTime_UTC", sessionBegun.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        SessionLog.ConvertAll(e => new System.Xml.Linq.XElement("Entry", e))).ToString());
                Set("SAPS_CollectedDebriefFiles", "EventLog.xml");
                Trigger("SAPS_debriefFilesReady");
            }
        }

        public int getSimulationID()
        {
            return ServerParameterStore.Get<int>("simulationID");
        }

        public void ReportInstructorDevice(string sessionRunId, string hostName, string manufacturer, string model, string serialNr, string uuid)
        {
            LastReportedInstructorDevice = new[] { sessionRunId, hostName, manufacturer, model, serialNr, uuid };
        }

        public string[] GetSupportedHWFeatures()
        {
            return SupportedHWFeatures;
        }

        /// <summary>No other client registers with the stand-in server.</summary>
        public NetDataLib.ClientInfo[] getRegisteredClientInfos()
        {
            return new NetDataLib.ClientInfo[0];
        }

        /// <summary>
        /// Writes the theme's states as the session's Scenario.xml in the file area: one events view whose
        /// execution elements are the states in their order (StorageId the state's id), each setting its values.
        /// Returns its path there.
        /// </summary>
        public string CreateScenarioFileFromCurrentStates()
        {
            var frames = new Scenario.FramesType();
            lock (themeStates)
                foreach (NetRpcLib.ExtendedStateInfo state in themeStates)
                    frames.ExecutionElementCol.Add(new Scenario.ExecutionElementType { StorageId = state.id, DisplayName = new Scenario.TranslatableStringType { PrimitiveValue = state.displayName },
                        EntryResponse = new Scenario.EntryResponseType { Responses = new Scenario.ResponsesType { SingleValueResponses = new Scenario.SingleValueResponsesType {
                            SingleValueResponseCol = Array.ConvertAll(state.paramsWithValues, p => new Scenario.SingleValueResponseType { Id = p.parameterEnumName, Value = p.value }).ToList() } } } });
            var file = new Scenario.ScenarioFile { EventViews = new Scenario.EventViewsType { EventViewCol = { new Scenario.EventViewType { Frames = frames } } } };
            var xml = new MemoryStream();
            new System.Xml.Serialization.XmlSerializer(typeof(Scenario.ScenarioFile)).Serialize(xml, file);
            serverFiles[Path.Combine("CurrentSession", "Scenario.xml")] = xml.ToArray();
            return Path.Combine("CurrentSession", "Scenario.xml");
        }

        /// <summary>Reads a profile or parameter value by name from the server store.</summary>
        public int easyGetInt(string name, string scope = "")
        {
            return ServerParameterStore.Get<int>(name);
        }

        public double easyGetDouble(string name, string scope = "")
        {
            return ServerParameterStore.Get<double>(name);
        }

        /// <summary>The running profile's value of the setting, kept in the server store under its name.</summary>
        public double getProfileDefaultDouble(string name)
        {
            return ServerParameterStore.Get<double>(name);
        }

        /// <summary>The stand-in server runs on this machine.</summary>
        public string getServerHostName()
        {
            return NetDataLib.HostNameInfo.GetActualComputerName();
        }

        /// <summary>Comments and events sent to the session log, in order.</summary>
        public readonly List<string> SessionLog = new List<string>();

        public void logComment(string comment)
        {
            SessionLog.Add(comment);
        }

        public void eventOccurred(NetRpcLib.EventValue eventValue)
        {
            SessionLog.Add(eventValue.values == null || eventValue.values.Length == 0 ? eventValue.eventId : eventValue.eventId + "=" + string.Join(",", eventValue.values));
        }

        /// <summary>User-defined variables of the scenario, kept in the server store under their names.</summary>
        public string GetUserDefinedVariableValue(string name)
        {
            return ServerParameterStore.Get<string>(name);
        }

        public void SetUserDefinedVariableValue(string name, string value)
        {
            Set(name, value);
        }

        /// <summary>The stand-in store always mirrors every variable, so subscribing changes nothing.</summary>
        public void SetUserDefinedVariableSubscription(string name, bool subscribe)
        {
        }

        public void stopClient()
        {
            ServerConnectionOk = false;
        }

        public void terminateClient()
        {
            ServerConnectionOk = false;
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>Asks the simulator to move a numeric response by delta over seconds, with a transition kind.</summary>
        public void setNumericParameter(int parameterIndex, int delta, int arg3, int arg4, int seconds, int transition)
        {
            Trace.WriteLine(string.Format("setNumericParameter {0} {1} {2} {3} {4} {5}", parameterIndex, delta, arg3, arg4, seconds, transition));
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        internal static readonly Dictionary<string, string[]> EnumNames = new Dictionary<string, string[]>();

        /// <summary>Declares the value names of a server enum parameter, as the server's parameter list does.</summary>
        public static void DeclareEnumParameter(string name, params string[] valueNames)
        {
            lock (EnumNames) { EnumNames[name] = valueNames; }
        }
    }

    internal partial class ServerMirrorParameter
    {
        private static string EnumValueName(string name, int value)
        {
            string[] names;
            lock (NetClientManager.EnumNames)
            {
                if (NetClientManager.EnumNames.TryGetValue(name, out names) && value >= 0 && value < names.Length)
                    return names[value];
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>The events view of the running scenario, as the server would send it.</summary>
        public string EventsViewXml;

        public string getEventsViewAsXML()
        {
            return EventsViewXml;
        }

        public void eventChecked(uint eventKey, EventValue eventValue)
        {
            eventOccurred(eventValue);
        }

        public void drugEventOccurred(UnifiedDrugAdministration drug)
        {
            SessionLog.Add(drug.drugEvent + "=" + drug.route + "," + drug.isoDose.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void drugEventChecked(uint eventKey, UnifiedDrugAdministration drug)
        {
            drugEventOccurred(drug);
        }

        public PendingRFID getCurrentRFIDTag()
        {
            return new PendingRFID();
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        public void compositeEventsChecked(uint eventKey, string eventId, EventKeyAndValues[] subEvents)
        {
            lock (SessionLog)
            {
                SessionLog.Add(eventId);
                foreach (EventKeyAndValues subEvent in subEvents)
                    SessionLog.Add(subEvent.eventId + "=" + string.Join(",", subEvent.values));
            }
        }
    }
}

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
    /// with a new id (from 1), updated, moved, deleted, made active, or set to wait for shocks. Each of the first
    /// five changes is announced as the "Scenario States Changed" event, as the server does.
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
            int id;
            lock (themeStates)
            {
                var state = new NetRpcLib.ExtendedStateInfo { id = ++lastStateId, displayName = name, description = "" };
                themeStates.Add(state);
                id = state.id;
            }
            Trigger("Scenario States Changed");
            return id;
        }

        public void UpdateState(NetRpcLib.ExtendedStateInfo state, string language)
        {
            lock (themeStates)
            {
                int index = themeStates.FindIndex(s => s.id == state.id);
                if (index >= 0)
                    themeStates[index] = state;
            }
            Trigger("Scenario States Changed");
        }

        public void DeleteState(int id)
        {
            lock (themeStates)
                themeStates.RemoveAll(s => s.id == id);
            Trigger("Scenario States Changed");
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
            Trigger("Scenario States Changed");
        }

        /// <summary>Makes the state the active one, reached over the transition time with the given curve.</summary>
        public void SetActiveState(int id, int transitionSeconds, string transitionType)
        {
            lock (themeStates)
                foreach (var state in themeStates)
                    state.isActive = state.id == id;
            Trigger("Scenario States Changed");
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

namespace NetClientLib
{
    public static class NetClientLibSapsParameterKeys
    {
        public const ParameterType EVENT_VIEW_UPDATED_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_NAME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_TIME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_DESCRIPTION_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType SCENARIO_PHASES_COUNT_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType EVENTS_VIEW_TIME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType DRUG_EVENT_OVERRIDES_PARAMETER_SCOPE = ParameterType.DOC;
    }
}

namespace NetClientLib
{
    public delegate void ModifyWindowPropertiesCallback(string windowId, SetWindowPropertyEnum visible, SetWindowPropertyEnum floating,
        SetWindowPropertyEnum active, SetWindowPropertyEnum enabled, SetWindowPropertyEnum selected);

    public partial class NetClientManager
    {
        ModifyWindowPropertiesCallback modifyWindowProperties;
        Action<string> modifyWindowLayout;
        Action<FileTransferClient.TransferDirection, string, long, long> transferProgress;
        string debriefingSystemHost;
        readonly Dictionary<string, object> components = new Dictionary<string, object>();

        /// <summary>The mode the in-memory server runs the session in (set by a test to run a patient case).</summary>
        public ExecutionMode ExecutionMode = ExecutionMode.Scenario;

        /// <summary>Whether the running session is a bleeding session (set by a test).</summary>
        public bool BleedingSession;

        public ExecutionMode getExecutionMode()
        {
            return ExecutionMode;
        }

        public bool isBleedingSession()
        {
            return BleedingSession;
        }

        public void logInstructorFeedback(string messageKey, LogArgument[] arguments)
        {
            lock (SessionLog) SessionLog.Add(messageKey);
        }

        public void registerSessionBookmark()
        {
            lock (SessionLog) SessionLog.Add("Bookmark");
        }

        /// <summary>Takes this client (instructor station) as the session's debrief system; false without a server.</summary>
        public bool SetDebriefingSystem(string hostName, bool remote)
        {
            if (!ServerConnectionOk)
                return false;
            debriefingSystemHost = hostName;
            return true;
        }

        public void ReleaseDebriefingSystem(string sessionId)
        {
            debriefingSystemHost = null;
        }

        /// <summary>Jobs queued while the link was down are sent again; the in-memory server loses none.</summary>
        public void addOldJobs()
        {
        }


        /// <summary>Registers a network component (a pane control) under its name; a later one of the same name replaces it.</summary>
        public void AddComponent(string name, object component)
        {
            components[name ?? ""] = component;
        }

        public void SetModifyWindowPropertiesCallback(ModifyWindowPropertiesCallback callback)
        {
            modifyWindowProperties = callback;
        }

        public void SetModifyWindowLayoutCallback(Action<string> callback)
        {
            modifyWindowLayout = callback;
        }

        public void SetTransferProgressCallback(Action<FileTransferClient.TransferDirection, string, long, long> callback)
        {
            transferProgress = callback;
        }

        /// <summary>The server (a scenario) asks the program to show, hide, float, activate or select a pane.</summary>
        public void ServerModifiesWindowProperties(string windowId, SetWindowPropertyEnum visible, SetWindowPropertyEnum floating,
            SetWindowPropertyEnum active, SetWindowPropertyEnum enabled, SetWindowPropertyEnum selected)
        {
            modifyWindowProperties?.Invoke(windowId, visible, floating, active, enabled, selected);
        }

        /// <summary>The server (a scenario) asks the program to load a window layout file.</summary>
        public void ServerModifiesWindowLayout(string layoutFile)
        {
            modifyWindowLayout?.Invoke(layoutFile);
        }
    }

    /// <summary>Keeps the parameter lists the clients created; SaveParameterLists stores their current values.</summary>
    public class ParameterManager
    {
        static readonly ParameterManager instance = new ParameterManager();

        public static ParameterManager sGet()
        {
            return instance;
        }

        /// <summary>How often the lists were saved (the in-memory server keeps every value already).</summary>
        public int SaveCount { get; private set; }

        public void SaveParameterLists()
        {
            SaveCount++;
        }
    }
}
