using System.Diagnostics;
using System.IO;

namespace ObsaVex
{
    /// <summary>
    /// Starts the companion programs of the instructor application from the folders FolderManager
    /// finds: the patient monitor, SimDesigner, the simulation setup assistant and the action
    /// editor. A program that is not installed cannot be started.
    /// </summary>
    public class ApplicationExecuter
    {
        private const string PATIENT_MONITOR_EXE = "PatientMonitorApplication.exe";
        private const string SIMDESIGNER_EXE = "SimDesigner.exe";
        private const string SETUP_ASSISTANT_EXE = "SimulationSetupAssistant.exe";
        private const string ACTION_EDITOR_EXE = "CommonActionEditor.exe";

        private static ApplicationExecuter mInstance;

        public static ApplicationExecuter get()
        {
            if (mInstance == null)
                mInstance = new ApplicationExecuter();
            return mInstance;
        }

        private static string ProgramIn(string folder, string exe)
        {
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, exe);
        }

        private static bool Start(string program, string arguments)
        {
            if (program == null || !File.Exists(program))
                return false;
            Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = Path.GetDirectoryName(program) });
            return true;
        }

        private string PatientMonitor => ProgramIn(FolderManager.Get().GetPatientMonitorAppFolder(), PATIENT_MONITOR_EXE);
        private string SimDesigner => ProgramIn(FolderManager.Get().GetSimDesignerPath(), SIMDESIGNER_EXE);
        private string SetupAssistant => ProgramIn(FolderManager.Get().GetSimulationSetupAssistantPath(), SETUP_ASSISTANT_EXE);

        public bool canStartPatientMonitor()
        {
            return PatientMonitor != null && File.Exists(PatientMonitor);
        }

        /// <summary>The arguments carry the connection and the monitor's mode or layout.</summary>
        public bool startPatientMonitor(string arguments)
        {
            return Start(PatientMonitor, arguments);
        }

        public bool canStartSimDesigner()
        {
            return SimDesigner != null && File.Exists(SimDesigner);
        }

        /// <summary>Opens the scenario file in SimDesigner; an empty path opens SimDesigner alone.</summary>
        public bool startSimDesigner(string scenarioFile)
        {
            return Start(SimDesigner, string.IsNullOrEmpty(scenarioFile) ? "" : "\"" + scenarioFile + "\"");
        }

        public bool canStartSimulationSetupAssistant()
        {
            return SetupAssistant != null && File.Exists(SetupAssistant);
        }

        public bool startSimulationSetupAssistant()
        {
            return Start(SetupAssistant, "");
        }

        /// <summary>Opens the user-action file of the session in the action editor.</summary>
        public bool startActionEditor(string userActionFile)
        {
            return Start(ProgramIn(FolderManager.Get().GetActionEditDirectory(), ACTION_EDITOR_EXE), string.IsNullOrEmpty(userActionFile) ? "" : "\"" + userActionFile + "\"");
        }
    }
}
