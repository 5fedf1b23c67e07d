/*
 * Hosts the session control in the pane framework: the constructor builds SessionControl with the
 * pane itself as its data context, so the view binds directly to IsPaused and PauseText. SetPaused
 * goes through the IsPaused setter, which raises change notification on every set, even when the
 * value is unchanged. Visibility changes go to the parameter visibility group keyed by this pane,
 * and UpdateGUILock always leaves the pane unlocked.
 */
using System.Resources;

using ObsaVex;
using avs2_lib.IntRanges;
using avs2_lib.Parameters;
using InstructorApplication.Properties;

namespace InstructorApplication
{
    /// <summary>
    /// Session pane; its only state is the pause flag that drives the pause label's visibility.
    /// It shows SessionControl, whose data context it is.
    /// </summary>
    class SessionControlPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly SessionControl content;
        public object Content { get { return content; } }

        bool _isPaused       = false;
        public bool IsPaused { get => _isPaused;
                               set { _isPaused = value;
                                     NotifyPropertyChanged("IsPaused"); } } 

        public string PauseText
        {
            get { return Resources.TitlePauseText; }
        }

        public SessionControlPane() : base()
        {
            ContentId = "SessionControl";
            content = new SessionControl { DataContext = this };
        } // ..ctor

        public void ConnectionObtained(NetClientLib.INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get(this).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
        }

        public void SetPaused(bool paused)
        {
            IsPaused = paused;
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
