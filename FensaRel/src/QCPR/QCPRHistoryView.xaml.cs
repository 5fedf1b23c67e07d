/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows;


namespace FensaRel.QCPR
{
    public partial class QCPRHistoryView : UserControl
    {
        public QCPRHistoryView()
        {
            InitializeComponent();
        }
    }
}
