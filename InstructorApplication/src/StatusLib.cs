using ElteNoPublic.Tools;
using NetParamLibCS;

namespace InstructorApplication
{
    /// <summary>
    /// Status of the session for the status bar: the technical alerts shown since the session started, and whether
    /// the debrief system can take the session (selected at start-up and reported present by the server).
    /// </summary>
    class StatusLib : PropertyChangedBase
    {
        ParameterDocValue<int> debriefingSystemMissingOrLost;
        bool debriefingEnabled;
        int warnings;

        public void SetupParameters()
        {
            ParameterLib.Assign( out debriefingSystemMissingOrLost, "SAPS_debriefingSystem_MissingOrLost", DebriefingSystemChanged );
        }

        void DebriefingSystemChanged()
        {
            NotifyPropertyChanged( () => DebriefingAvailable );
        }

        /// <summary>
        /// A debrief system was selected for the session (StartupLib.DebriefingEnabled).
        /// </summary>
        public bool DebriefingEnabled
        {
            get { return debriefingEnabled; }
            set
            {
                debriefingEnabled = value;
                NotifyPropertyChanged( () => DebriefingEnabled );
                NotifyPropertyChanged( () => DebriefingAvailable );
            }
        }

        /// <summary>
        /// The selected debrief system is there: enabled, and not reported missing by the server.
        /// </summary>
        public bool DebriefingAvailable
        {
            get
            {
                return debriefingEnabled &&
                       ( debriefingSystemMissingOrLost == null || debriefingSystemMissingOrLost.paramValue != ( int )NetRpcLib.DebriefingState.Missing );
            }
        }

        /// <summary>
        /// Technical alerts counted since the session started.
        /// </summary>
        public int Warnings
        {
            get { return warnings; }
            set
            {
                warnings = value;
                NotifyPropertyChanged( () => Warnings );
            }
        }

        /// <summary>
        /// A new session starts without alerts.
        /// </summary>
        public void ResetWarnings()
        {
            Warnings = 0;
        }
    }
}
