using System.Windows;
using System.Windows.Controls;



namespace FensaRel.EventViews
{
    /// <summary>
    /// Interaction logic for EventView.xaml
    /// </summary>
    public partial class EventView : UserControl
    {
        public EventView()
        {
            // Builds the control from EventView.xaml; named elements exist only after this call.
            InitializeComponent();
        }

    }



}
