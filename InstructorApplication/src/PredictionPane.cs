using System.Windows.Forms;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace InstructorApplication
{
    /// <summary>
    /// Pane for the predicted patient values: the same monitor values as the patient monitor pane, for the
    /// instructor's preview. Created anew by each PaneManager.Setup.
    /// </summary>
    class PredictionPane : PatientMonitorPane
    {
        readonly LleapEventHubHandlerService _lleapEventHubHandlerService;

        public PredictionPane(Form parent, LleapEventHubHandlerService lleapEventHubHandlerService) : base(parent, "Prediction")
        {
            _lleapEventHubHandlerService = lleapEventHubHandlerService;
        }
    }
}
