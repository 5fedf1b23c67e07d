// Stand-in for SapsCommonResources.Properties.Resources, the shared UI strings of the maker's programs (read by the
// instructor program's XAML through x:Static). Working replacement (logic): each string is translated by the
// Translator under its own name, which gives the name itself when no translation is loaded.
namespace SapsCommonResources.Properties
{
    public class Resources
    {
        static string Get(string name) => Translator.gettextTranslate(name, false);

        public static string Event_OpenToolTip => Get(nameof(Event_OpenToolTip));
        public static string Event_PanelEventConsoleOpen => Get(nameof(Event_PanelEventConsoleOpen));
        public static string SessionPause_PanelControl => Get(nameof(SessionPause_PanelControl));
        public static string SessionStart_PanelInterlock => Get(nameof(SessionStart_PanelInterlock));
        public static string TitleLearnersSignedOn => Get(nameof(TitleLearnersSignedOn));
        public static string Control_Session_PauseResumeToolTip => Get(nameof(Control_Session_PauseResumeToolTip));
        public static string Control_Session_Start_StopToolTip => Get(nameof(Control_Session_Start_StopToolTip));
    }
}
