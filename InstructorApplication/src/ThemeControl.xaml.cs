namespace InstructorApplication
{
    /// <summary>
    /// The theme pane's view (its DataContext is the pane's ThemeView_VM): the theme's states, the current one, and
    /// the commands that start, make, delete and order states, set a transition, the theme switch and the shocks settings.
    /// </summary>
    public partial class ThemeControl : ElteNoPublic.Base.UserControls.LleapBaseSpecialIotUserControl
    {
        public ThemeControl()
        {
            InitializeComponent();
        }
    }
}
