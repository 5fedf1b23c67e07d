using FensaRel;
using FensaRel.Manikin_PC_Status;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane that shows the manikin's status (FensaRel's ManikinStatus); the control's attention requests mark the
    /// pane. Its parameters belong to the shared Manikin_PC_StatusManager (set up by ConnectionsStatusPane).
    /// </summary>
    class ManikinStatusPane : PaneBase, IPaneContent
    {
        readonly ManikinStatus content;

        public object Content { get { return content; } }

        public ManikinStatusPane()
        {
            content = new ManikinStatus();
            ContentId = "ManikinStatus";
            content.NeedAttention += new NeedAttentionHandler(this.NeedAttentionEventHandler);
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
