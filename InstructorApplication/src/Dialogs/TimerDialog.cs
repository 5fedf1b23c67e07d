using System;
using System.Windows;
using System.Windows.Controls;
using Lleap.EventHub.Handler.Services;
using ElteNoPublic.Base.Windows;

namespace InstructorApplication.Dialogs;

public partial class TimerDialog : LleapBaseWindow {
    /// <summary>
    /// Set only after the window has closed. A closed WPF window cannot be shown again, so callers
    /// check this to decide whether to create a new dialog.
    /// </summary>
    public bool IsClosed { get; private set; }
    public TimerDialog(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService) {
        InitializeComponent();
        // The buttons run the stopwatch commands of the session's clock.
        DataContext = Global.SessionLib;
    }

    /// <summary>
    /// On Closed
    /// </summary>
    /// <param name="e">Event Arguments</param>
    protected override void OnClosed(EventArgs e) {
        base.OnClosed(e);
        // Set after base.OnClosed so that handlers raised there still see the dialog as open.
        IsClosed = true;
    }
}
