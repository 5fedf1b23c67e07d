using System.Windows.Input;

namespace InstructorApplication
{
    /// <summary>
    /// The commands of the session-control buttons (SessionControl.xaml); the main window binds those that have a
    /// handler (start/stop, pause/resume); the others stay unbound, so their buttons are disabled.
    /// </summary>
    static class Commands
    {
        public static readonly RoutedUICommand SessionStartStop = new RoutedUICommand( "SessionStartStop", "SessionStartStop", typeof( Commands ) );
        public static readonly RoutedUICommand SessionPauseResume = new RoutedUICommand( "SessionPauseResume", "SessionPauseResume", typeof( Commands ) );
        public static readonly RoutedUICommand ClinicalSignOnOff = new RoutedUICommand( "ClinicalSignOnOff", "ClinicalSignOnOff", typeof( Commands ) );
        public static readonly RoutedUICommand EventMenuShow = new RoutedUICommand( "EventMenuShow", "EventMenuShow", typeof( Commands ) );
        public static readonly RoutedUICommand GoToNarrativeTabUrl = new RoutedUICommand( "GoToNarrativeTabUrl", "GoToNarrativeTabUrl", typeof( Commands ) );
        public static readonly RoutedUICommand GoToAssessmentTabUrl = new RoutedUICommand( "GoToAssessmentTabUrl", "GoToAssessmentTabUrl", typeof( Commands ) );
    }
}
