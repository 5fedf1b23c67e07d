/*
 * Code-behind for a user control that only loads its XAML content.
 */
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.ThemeView.Views
{
    public partial class TransitionControl_View : LleapBaseSpecialIotUserControl
    {
        public TransitionControl_View() 
        {
            InitializeComponent();
        }
    }
}
