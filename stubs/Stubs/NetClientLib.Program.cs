// Stand-in for NetClientLib (client side of the simulator link, a device/server link): the members only the
// instructor program (012) calls, beside NetClientLib.cs. Plain stand-in over the same in-memory server. The
// partial class extends NetClientManager in NetClientLib.cs (declared partial when the two files are combined).
using System;
using System.Collections.Generic;
using NetDataLib;
using NetFileLib.Wcf.Client;
using NetRpcLib;
using NetRpcLib.Wcf;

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
