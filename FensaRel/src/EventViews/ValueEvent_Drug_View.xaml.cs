using System.Windows;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
	public partial class ValueEvent_Drug_View : UserControl
	{
		public ValueEvent_Drug_View()
		{
			InitializeComponent();
			this.Loaded += ( sender, e ) =>
			{
				// Under old WinXP theme UserControls don't get the focus,
				// so we force focusing here, otherwise the tab control
				// will steal the key events and the number input won't work
				// as expected
				OKButton.Focus();
			};
		}

		/// <summary>
		/// This runs alongside the focus handler added in the constructor, since both are attached
		/// to Loaded.
		/// </summary>
		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
			ValueEvent_View_Helper.UserControl_Loaded( this, 500, 850 );
		}
	}
}
