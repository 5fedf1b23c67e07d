using FensaRel.ThemeView;
using NetClientLib;

namespace InstructorApplication
{
    /// <summary>
    /// Pane with the theme's states (FensaRel's StatesView_View). It shows the same theme view model as the theme
    /// control pane, so a state chosen or reordered here is the one the theme control runs.
    /// </summary>
    class StatePane : PaneBase, IPaneContent
    {
        readonly StatesView_View content;

        public object Content { get { return content; } }

        public StatePane(ThemeControlPane themeControlPane)
        {
            content = new StatesView_View { DataContext = themeControlPane.Content };
            ContentId = "States";
        }
    }
}
