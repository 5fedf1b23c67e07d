using System.Windows.Forms;
using ElteNo;
using ObsaVex;

namespace InstructorApplication.Panes
{
    /// <summary>
    /// Puts one of ElteNo's WinForms pane controls into a dock pane. The control's name is the pane's id; the
    /// control gets its connection and parameters from PaneManager (through GUC).
    /// </summary>
    class GenericUserControlPane : PaneBase, IWinFormsPane
    {
        public GenericUserControlPane( GenericUserControl control )
        {
            GUC = control;
            ContentId = control.Name;
            Title = string.IsNullOrEmpty( control.Text ) ? control.Name : control.Text;
        }

        public GenericUserControl GUC { get; private set; }

        public Control Control { get { return GUC; } }

        protected override void VisibilityChanged( bool isVisible )
        {
            ParameterVisibilityGroupManager.Get( GUC ).parameterContainerVisibilityChanged( isVisible );
        }
    }
}
