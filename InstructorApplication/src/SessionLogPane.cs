using FensaRel.LogView;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane that shows the session log (FensaRel's LogView over its LogElements_VM). A new log entry marks the pane
    /// for attention while it is not selected.
    /// </summary>
    class SessionLogPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly LogElements_VM viewModel;
        readonly LogView content;

        public object Content { get { return content; } }

        public SessionLogPane()
        {
            ContentId = "SessionLog";
            viewModel = new LogElements_VM();
            viewModel.TriggerNeedAttention = () => NeedAttentionEventHandler(this, null);
            viewModel.AddCommentEvent += () => Messenger.Publish(EventEnum.AddComment);
            content = new LogView(viewModel) { DataContext = viewModel };
        }

        public LogElements_VM GetViewModel()
        {
            return viewModel;
        }

        /// <summary>
        /// Asks the server for the whole log again.
        /// </summary>
        public void ReloadLog()
        {
            viewModel.ArchiveRequestReload();
        }

        public void LanguageUpdated()
        {
            viewModel.LanguageUpdated();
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
            viewModel.SetupParamters();
        }

        public void SetPaused(bool paused)
        {
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
            viewModel.UpdateGUIFromCapabilities();
        }
    }
}
