/*
 * Code-behind that only loads the XAML layout for the RFID view and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using NetClientLib;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for RFID_View.xaml
	/// </summary>
	public partial class RFID_View : LleapBaseSpecialIotUserControl
	{
		public RFID_View()
		{
			InitializeComponent();
		}
	}
}
