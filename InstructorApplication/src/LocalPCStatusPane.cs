using FensaRel.Manikin_PC_Status;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane that shows the local PC's status (FensaRel's LocalPCStatus). Its parameters belong to the shared
    /// Manikin_PC_StatusManager, which ConnectionsStatusPane sets up; this pane only reports its visibility to
    /// the manager's shared group.
    /// </summary>
    class LocalPCStatusPane : PaneBase, IPaneContent
    {
        readonly LocalPCStatus content;

        public object Content { get { return content; } }

        public LocalPCStatusPane()
        {
            content = new LocalPCStatus();
            ContentId = "LocalPCStatus";
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get<Manikin_PC_StatusManager>(Manikin_PC_StatusManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
        }

        /// <summary>
        /// Status panes are never GUI-locked.
        /// </summary>
        public override void UpdateGUILock()
        {
            IsGUILocked = false;
        }
    }
}
