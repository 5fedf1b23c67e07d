/*
 * Dock pane that wraps any IGenericWPFUserControl under a caller-given content id and passes
 * visibility, parameter setup, pausing, closing and capability updates on to it.
 */
using NetClientLib;
using FensaRel;
using Xceed.Wpf.AvalonDock.Layout;
using FensaRel.InputDialogPanel;

namespace InstructorApplication.Panes
{
    class GenericWPFUserControlPane : PaneBase, IParameterContainer
    {
        private IGenericWPFUserControl _content;

        public object Content { get => _content; }

        public GenericWPFUserControlPane() : base() { }

        public GenericWPFUserControlPane(IGenericWPFUserControl content, string id) : this()
        {
            _content = content;
            ContentId = id;

            // Only content that implements INeedAttentionInterface gets its NeedAttention event
            // wired to the pane's handler.
            if (content is INeedAttentionInterface)
                (content as INeedAttentionInterface).NeedAttention += NeedAttentionEventHandler;
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            _content.VisibilityChanged(IsVisible);
        }

        public void SetupParameters()
        {
            _content.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
            _content.SetPaused(paused);
        }

        public void PrepareToClose()
        {
            _content.PrepareToClose();
        }

        public void UpdateGUIFromCapabilities()
        {
            _content.UpdateGUIFromCapabilities();
        }

        public override void UpdateGUILock()
        {
            // An InputDialogPanelView is never locked; every other content follows the base
            // locking rule.
            if (_content is InputDialogPanelView)
            {
                IsGUILocked = false;//To avoid greyed out input dialog
            }
            else base.UpdateGUILock();
        }
    }
}
