/*
 * Adapts a ThemeView_VM view model to the pane framework: the constructor creates the view model
 * and exposes it as Content, and the setup, session-ready, pause, capability and save calls are
 * each passed straight to it. Visibility changes go to the parameter visibility group keyed by the
 * view model, whereas SessionControlPane keys that group by itself.
 */
using System;
using System.Resources;

using ObsaVex;
using avs2_lib.IntRanges;
using avs2_lib.Parameters;

namespace InstructorApplication
{
    class ThemeControlPane : PaneBase, IParameterContainer, IPaneContent
    {
        private FensaRel.ThemeView.ThemeView_VM content;
        public Object Content
        {
            get { return content; }
        }

        public ThemeControlPane() : base()
        {
            ContentId = "ThemeControl";
            content = new FensaRel.ThemeView.ThemeView_VM();
        } // ..ctor

        public void ConnectionObtained(NetClientLib.INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void SessionReadyToStart()
        {
            content.SessionReadyToStart();
        }

        public void SetPaused(bool paused)
        {
            content.PauseChanged(paused);
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
            content.UpdateGUIFromCapabilities();
        }

        public void SaveTheme()
        {
            content.SaveTheme();
        }
    }
}
