namespace InstructorApplication
{
    /// <summary>
    /// The theme pane's view (its DataContext is the pane's ThemeView_VM): the theme's states, the current one, and
    /// the commands that start a state, make a new one from the current values and set its transition.
    /// </summary>
    public partial class ThemeControl : ElteNoPublic.Base.UserControls.LleapBaseSpecialIotUserControl
    {
        public ThemeControl()
        {
            InitializeComponent();
        }
    }
}
