namespace InstructorApplication
{
    /// <summary>
    /// The status bar pane: the session's state (scenario, clock, pause) and the status of the debrief system and
    /// technical alerts, shown by the main window's pane view template.
    /// </summary>
    class StatusBarPane : PaneBase
    {
        public StatusBarPane()
        {
            ContentId = "StatusBar";
        }

        public SessionLib Session { get { return Global.SessionLib; } }

        public StatusLib Status { get { return Global.StatusLib; } }

        /// <summary>
        /// The status bar stays usable while the GUI is locked.
        /// </summary>
        public override void UpdateGUILock()
        {
            IsGUILocked = false;
        }
    }
}
