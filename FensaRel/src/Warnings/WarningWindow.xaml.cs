/*
 * Window that shows one warning from a WarningWindowViewModel and reports its life cycle, with the
 * tag, to an optional handler. The handler hears "shown" on Show or ShowDialog and "closed",
 * together with the do-not-show-again choice, on close. ShowAsTask shows the window on the UI
 * thread and completes only once OnClosed signals the wait handle. Navigate opens https links with
 * an offline hint and can also close the window.
 */
using FensaRel.Framework;
using FensaRel.Properties;
using Lleap.EventHub.Handler.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace FensaRel.Warnings
{
  /// <summary>
  /// Interaction logic for WarningWindow.xaml
  /// </summary>
  public partial class WarningWindow : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow, Warnings.IWarningWindow
  {
    public enum WarningSeverity
    {
      Warning,
      Error
    }

    public bool DoNotShowAgainChecked { get; set; }

    private readonly Action<string /*tag*/, bool /*show*/, bool /*doNotShowAgain*/> showCloseHandler;
    private readonly AutoResetEvent closeWaiter = new AutoResetEvent(false);
    private string tag;
  

    public WarningWindow(string tag, Window ownerWindow, Action<string, bool, bool> showCloseHandler, WarningWindowViewModel model) : base(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance())
    {
      this.tag = tag;

      // An Id already set on the model wins over the tag.
      if (String.IsNullOrEmpty(model.Id))
        model.Id = tag; // Allow ID to be specifically added here

      this.showCloseHandler = showCloseHandler;
      // Without an owner the application's main window is used, or none when there is no current
      // application.
      this.Owner = (ownerWindow == null) ? Application.Current?.MainWindow : ownerWindow;

      model.WindowAccess = this;

      DataContext = model;
      InitializeComponent();
    }

    public Task ShowAsTask()
    {
      return Task.Run(() => {
        Dispatcher.Invoke(Show);
        // Blocks a pool thread until OnClosed sets the event; the event resets after releasing one
        // waiter.
        closeWaiter.WaitOne();
        return;
      });
    }

    /// <summary>
    /// Window standard showing
    /// </summary>
    new public void Show()
    {
      // Inform that we have been shown
      if (showCloseHandler != null)
        showCloseHandler(tag, true, false);

      base.Show();
    }

    /// <summary>
    /// Window modal dialog showing
    /// </summary>
    public void ShowDialog()
    {
      // Inform that we have been shown
      if(showCloseHandler != null)
        showCloseHandler(tag, true, false);

      base.ShowDialog();
    }

    protected override void OnClosed(EventArgs e)
    {
      // Set before the handler runs, so a waiting ShowAsTask completes even if the handler throws.
      closeWaiter.Set();

      // Inform that we have been closed
      if (showCloseHandler != null)
        showCloseHandler(tag, false, DoNotShowAgainChecked);

      base.OnClosed(e);
    }

    public void Navigate(string url, bool closeWindowAlso = false)
    {
      // Only https links are opened, matched case-insensitively; other URLs are ignored, but
      // closeWindowAlso still applies.
      if (url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
      {
        string offlineText = Properties.Resources.GENERIC_OFFLINE_URL_INFO;

        // specific offline text instruction texts...
        if(url == Properties.Resources.MAMA_DELIVERY_USER_GUIDE_URL)
          offlineText = Properties.Resources.MAMA_OFFLINE_USERGUIDE_INFO;

        FensaRel.Framework.HelpFileLauncher.ShowURL(url, offlineText);
      }
      if (closeWindowAlso)
      {
        this.Close();
      }
    }

    public void DoNotShowAgain(bool hide)
    {
      DoNotShowAgainChecked = hide; 
    }

    private void StartDragMove(object sender, MouseButtonEventArgs e)
    {
      var element = e.MouseDevice.Target;

      // Only drags from these background element types, so clicks on other controls such as
      // buttons are left alone.
      if (element is System.Windows.Controls.Border || element is System.Windows.Controls.Grid || element is System.Windows.Controls.TextBlock)
      {
        DragMove();
      }
    }
  }
}
