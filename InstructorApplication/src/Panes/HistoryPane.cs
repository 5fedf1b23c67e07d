/*
 * Three dock panes for the QCPR history, live and score views, all built the same way. Each pane
 * creates its own view model, uses it as content and forwards its NeedAttention event to the
 * pane's handler. Visibility changes go to the parameter visibility group keyed by that view
 * model. Parameter setup, pausing, closing and capability updates do nothing, and UpdateGUILock
 * always leaves the pane unlocked.
 */
using NetClientLib;
using FensaRel;
using FensaRel.QCPR;

namespace InstructorApplication.Panes
{
    class QCPRHistoryPane : PaneBase, IParameterContainer
    {
        private QCPRHistoryViewModel _content;

        public object Content { get => _content; }

        public QCPRHistoryPane() : base()
        {
            _content = new QCPRHistoryViewModel();
            ContentId = "CPRHistory";
            
            _content.NeedAttention += NeedAttentionEventHandler;
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ObsaVex.ParameterVisibilityGroupManager.Get(_content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
        }

        public void SetPaused(bool paused)
        {
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
        }

        /// <summary>
        /// Overrides the base locking rule, so this pane stays usable whatever the lock state is.
        /// </summary>
        public override void UpdateGUILock()
        {
            IsGUILocked = false;
        }
    }

    /// <summary>
    /// Same pattern as the history pane, with the live view model and content id CPR.
    /// </summary>
    class QCPRLivePane : PaneBase, IParameterContainer
    {
        private QCPRLiveViewModel _content;

        public object Content { get => _content; }

        public QCPRLivePane() : base()
        {
            _content = new QCPRLiveViewModel();
            ContentId = "CPR";
            
            _content.NeedAttention += NeedAttentionEventHandler;
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ObsaVex.ParameterVisibilityGroupManager.Get(_content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
        }

        public void SetPaused(bool paused)
        {
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
        }

        public override void UpdateGUILock()
        {
            IsGUILocked = false;
        }
    }

    /// <summary>
    /// Same pattern again, with the score view model and content id CPRScore.
    /// </summary>
    class QCPRScorePane : PaneBase, IParameterContainer
    {
        private QCPRScoreViewModel _content;

        public object Content { get => _content; }

        public QCPRScorePane() : base()
        {
            _content = new QCPRScoreViewModel();
            ContentId = "CPRScore";
            
            _content.NeedAttention += NeedAttentionEventHandler;
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ObsaVex.ParameterVisibilityGroupManager.Get(_content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
        }

        public void SetPaused(bool paused)
        {
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
        }

        public override void UpdateGUILock()
        {
            IsGUILocked = false;
        }
    }
}
