using FensaRel.Ctg;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane of the instructor's CTG monitor (FensaRel's CtgInstructorMonitor_View over its CtgInstructorMonitor_VM).
    /// Its setup makes this view model the one that opens the EFM editor (CtgInstructorMonitor_VM.ShowEFMEditor).
    /// </summary>
    class CtgMonitorPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly CtgInstructorMonitor_VM viewModel;
        readonly CtgInstructorMonitor_View content;

        public object Content { get { return content; } }

        public CtgMonitorPane()
        {
            ContentId = "CtgMonitor";
            viewModel = new CtgInstructorMonitor_VM();
            content = new CtgInstructorMonitor_View { DataContext = viewModel };
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get(viewModel).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            viewModel.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
        }

        /// <summary>
        /// Called when the program closes: the view model stops receiving the CTG stream.
        /// </summary>
        public void PrepareToClose()
        {
            viewModel.Dispose();
        }

        public void UpdateGUIFromCapabilities()
        {
        }
    }
}
