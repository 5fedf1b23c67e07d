/*
 * Code-behind for a window that only loads its XAML and passes the event hub service to its base
 * window.
 */
using Lleap.Ui.Base.Bases.Windows;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace FensaRel.ThemeView.Views
{
    public partial class CreateNewState_View : LleapBaseWindow
    {
        public CreateNewState_View(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
        }
    }
}
