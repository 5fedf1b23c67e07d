using Lleap.Ui.Base.Bases.UserControls;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for RFID_AckNack_View.xaml
	/// </summary>
	public partial class RFID_AckNack_View : LleapBaseSpecialIotUserControl
	{
		/// <summary>
		/// Its layout and bindings come entirely from XAML.
		/// </summary>
		public RFID_AckNack_View()
		{
			InitializeComponent();
		}
	}
}
