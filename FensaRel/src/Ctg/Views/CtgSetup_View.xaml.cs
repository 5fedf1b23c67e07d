using System.Windows;
using System.Windows.Controls;
using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg.Views
{
    /// <summary>
    /// Interaction logic for CtgSetup_View.xaml
    /// </summary>
    public partial class CtgSetup_View : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CtgSetup_View"/> class.
        /// </summary>
        public CtgSetup_View()
        {
            // The list and buttons in this view all route their events through the base
            // LocalClickEventHandler.
            InitializeComponent();
        }
    }
}
