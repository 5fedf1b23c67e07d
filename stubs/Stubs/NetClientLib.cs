// Stand-in for NetClientLib, the client side of the simulator link (a device/server link): plain
// stand-in. It keeps an in-memory server: one parameter store keyed by parameter name, shared by
// every mirror of that name (so one client's write reaches the listeners every other client added),
// and a file area for uploads and downloads. Starting a scenario, theme or patient succeeds when its
// file (or patient) is known to the server and makes the caller master with a new simulation id.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using NetParamLibCS;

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

        private static readonly Dictionary<string, ParameterEntry> entries = new Dictionary<string, ParameterEntry>();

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
        private void Set(object value) { ServerParameterStore.Set(entry, value, this); }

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
            BeginSimulation(masterId);
            return 0;
        }

        public int switchTheme(string themeFileName)
        {
            return ServerConnectionOk && serverFiles.ContainsKey(Path.Combine("CurrentSession", themeFileName)) ? 0 : 1;
        }

        public void restartScenario(string userId, string masterId)
        {
            BeginSimulation(masterId);
        }

        public void startPatient(string patientId, string profile, string masterId)
        {
            if (patients.Contains(patientId))
                BeginSimulation(masterId);
        }

        public void restartPatient(string masterId)
        {
            BeginSimulation(masterId);
        }

        private void BeginSimulation(string masterId)
        {
            ServerParameterStore.Set(ServerParameterStore.Entry("simulationID"), getSimulationID() + 1, this);
            ServerParameterStore.Set(ServerParameterStore.Entry("Go to Debriefing"), false, this);
            ServerParameterStore.Set(ServerParameterStore.Entry("SAPS_masterId"), masterId, this);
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

        /// <summary>The stand-in server keeps no simulation states, so no scenario file is made.</summary>
        public string CreateScenarioFileFromCurrentStates()
        {
            return "";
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
            ServerParameterStore.Set(ServerParameterStore.Entry(name), value, this);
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
