using System.Windows;
using System.Windows.Controls;
using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg.Views
{
    /// <summary>
    /// Interaction logic for InstantTrend_View.xaml
    /// </summary>
    public partial class InstantTrend_View : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantTrend_View"/> class.
        /// </summary>
        public InstantTrend_View()
        {
            // The controls in this view all route their events through the base
            // LocalClickEventHandler.
            InitializeComponent();
        }
    }
}
