/*
 * Code-behind for a modal dialog whose OK handler accepts and closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
    /// <summary>
    /// Interaction logic for ValueEventDialog.xaml
    /// </summary>
    public partial class ValueEventDialog : Window
    {
        public ValueEventDialog()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // This makes ShowDialog return true. It throws unless the window was opened with
            // ShowDialog.
            this.DialogResult = true;
            Close();
        }

    }
}
