using System.Windows;

namespace FensaRel.Framework.Internal
{
    /// <summary>
    /// Window that WindowManager.CreateDialog puts a located view into (content), sized from the view
    /// (canvas).
    /// </summary>
    public partial class DialogView : Window, IDialog
    {
        public DialogView()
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
