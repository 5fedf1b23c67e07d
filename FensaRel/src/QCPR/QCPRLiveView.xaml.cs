using System.Windows.Controls;

namespace FensaRel.QCPR
{
    /// <summary>
    /// Interaction logic for QCPRLiveView.xaml
    /// </summary>
    public partial class QCPRLiveView : UserControl
    {
        public QCPRLiveView()
        {
            InitializeComponent();
        }
    }
}
