/*
 * Hosts the CTG options view model in a pane; parameter setup and visibility go to that view model
 * instance. Pausing disables only its Library member, and the remaining pane hooks do nothing.
 */
using FensaRel;
using System.Windows.Forms;
using UnifiedLogLib;
using NetClientLib;
using ObsaVex;



namespace InstructorApplication
{
    class CtgOptionsPane : PaneBase, IParameterContainer, IPaneContent
    {
        private CtgOptions_VM content;

        public object Content { get { return content; } }

        public CtgOptionsPane()
        {
            content = new CtgOptions_VM();
            ContentId = "CTGOptions";
        }

        public void ReloadEvents()
        {
        }

        private void vm_RequestClose()
        {
        }

        public void SetPaused(bool paused)
        {
            // Only the Library is disabled; the rest of the view model is not touched while
            // paused.
            content.Library.IsEnabled = !paused;
        }
        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get<CtgOptions_VM>(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void PrepareToClose()
        {
        }


        public void LanguageUpdated()
        {
        }

        public void UpdateGUIFromCapabilities() { ; }
    }
}
