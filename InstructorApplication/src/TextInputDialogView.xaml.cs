/*
 * Code-behind for the dialog window: it passes the event hub handler service to the
 * LleapBaseWindow base and loads the XAML layout through InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using ElteNoPublic.Base.Windows;

namespace InstructorApplication
{
	/// <summary>
	/// Interaction logic for TextInputDialogView.xaml
	/// </summary>
	public partial class TextInputDialogView : LleapBaseWindow
	{
		public TextInputDialogView(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
		{
			InitializeComponent();
		}
	}

}
