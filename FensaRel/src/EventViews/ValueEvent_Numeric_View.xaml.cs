/*
 * Code-behind for the numeric value event view; once loaded, it passes itself with 400 and 600 to
 * ValueEvent_View_Helper.UserControl_Loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for ValueEvent_Numeric_View.xaml
	/// </summary>
	public partial class ValueEvent_Numeric_View : UserControl
	{
		public ValueEvent_Numeric_View()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			ValueEvent_View_Helper.UserControl_Loaded(this, 400, 600);
		}
	}
}
