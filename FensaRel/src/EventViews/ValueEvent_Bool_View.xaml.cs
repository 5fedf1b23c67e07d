/*
 * Code-behind that only loads the XAML layout for the boolean value event view.
 */
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for ValueEvent_Bool_View.xaml
	/// </summary>
	public partial class ValueEvent_Bool_View : LleapBaseSpecialIotUserControl
	{
		public ValueEvent_Bool_View()
		{
			InitializeComponent();
		}
	}
}
