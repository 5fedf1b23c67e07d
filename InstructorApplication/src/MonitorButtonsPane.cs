/*
 * Hosts the monitor buttons control in a dock pane and passes parameter setup, visibility changes
 * and capability updates to it. Pausing and closing leave the control unchanged.
 */
using FensaRel;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane with the patient monitor's buttons (FensaRel's MonitorButtonsControl): which curves the monitor shows,
    /// alarms, volume and power.
    /// </summary>
    class MonitorButtonsPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly MonitorButtonsControl content;
        readonly LleapEventHubHandlerService _lleapEventHubHandlerService;

        public object Content { get { return content; } }

        public MonitorButtonsPane(LleapEventHubHandlerService lleapEventHubHandlerService)
        {
            _lleapEventHubHandlerService = lleapEventHubHandlerService;
            content = new MonitorButtonsControl();
            ContentId = "MonitorButtons";
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            // The control itself is the key of the parameter visibility group here, the same
            // object whose SetupParameters creates the parameters.
            ParameterVisibilityGroupManager.Get(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
        }

        public void PrepareToClose()
        {
        }

        /// <summary>
        /// The manikin type and whether the patient monitor is connected directly to the linkbox
        /// are read from SessionManager at call time. Calling this before the session's manikin is
        /// set would base the buttons on the previous values.
        /// </summary>
        public void UpdateGUIFromCapabilities()
        {
            content.UpdateGUIFromCapabilities(SessionManager.get().ManikinType, SessionManager.IsPatientMonitorConnectedDirectlyToLinkbox);
        }
    }
}
