namespace InstructorApplication
{
    /// <summary>
    /// Advice texts sent with the click events of the session-control buttons (SessionControl.xaml).
    /// </summary>
    static class PanelConstants
    {
        public const string SESSION_START = "SessionStart";
        public const string SESSION_PAUSE = "SessionPause";
    }
}
