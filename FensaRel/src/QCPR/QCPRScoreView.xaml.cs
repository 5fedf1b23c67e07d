using System.Windows.Controls;

namespace FensaRel.QCPR
{
    /// <summary>
    /// Interaction logic for QCPRScoreView.xaml
    /// </summary>
    public partial class QCPRScoreView : UserControl
    {
        public QCPRScoreView()
        {
            InitializeComponent();
        }
    }
}
