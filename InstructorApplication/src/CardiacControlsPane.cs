/*
 * Wraps a WinForms heart rhythm controller in a pane and forwards parameter setup, pause state,
 * visibility and capability updates to it. The controller is created once in the constructor and
 * exposed through Control.
 */
using System.Windows.Forms;
using UnifiedLogLib;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    class CardiacControlsPane : PaneBase, IParameterContainer, IWinFormsPane
    {
        private ElteNo.heartRhythmController content;

        public Control Control { get { return content; } }

        public CardiacControlsPane()
        {
            content = new ElteNo.heartRhythmController();
            ContentId = "CardiacControls";
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            // Visibility is reported to the group registered for this controller instance, not to
            // a shared manager.
            ParameterVisibilityGroupManager.Get<ElteNo.heartRhythmController>(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
            content.SetPaused(paused);
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
            content.UpdateGUIFromCapabilities();
        }
    }
}
