/*
 * Code-behind that only loads the XAML layout of the flow-meter tag selection view, with no logic
 * of its own.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows.Controls;
using System.Windows;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for RFID_SelectFlowMeterEvent_View.xaml
	/// </summary>
	public partial class RFID_SelectFlowMeterEvent_View : LleapBaseSpecialIotUserControl
	{
		public RFID_SelectFlowMeterEvent_View()
		{
			InitializeComponent();
		}
	}
}
