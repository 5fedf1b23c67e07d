using System.Windows;

namespace FensaRel.Framework.Internal
{
    /// <summary>
    /// Window that WindowManager.CreateOldStyleDialog and CreateCustomDialog put a located view into
    /// (content); it opens maximized unless the caller sets another state.
    /// </summary>
    public partial class OldStyleDialogView : Window, IDialog
    {
        public OldStyleDialogView()
        {
            InitializeComponent();
        }

        public void BringToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }
    }
}
