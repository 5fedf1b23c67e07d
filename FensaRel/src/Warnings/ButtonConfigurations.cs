/*
 * Fills the button slots a warning window offers. One of three constructors builds either an
 * OK/cancel pair, an optional set of standard buttons, or a contact-first layout. Slots a
 * constructor does not fill stay null, and each filled slot carries the action the view model runs
 * against the window.
 */
using System;
using FensaRel.Warnings;

namespace FensaRel.Warnings
{
  public class ButtonConfigurations
  {
    private const string CONTACT_ZALREVEL_URL = "https://support.example/customer-service/";

    public bool ShowDismiss { get; set; }
    public bool ShowContactZalrevel { get; set; }
    public String UserGuideURL { get; set; }
    public ButtonConfiguration PrimaryButton { get; set; }
    public ButtonConfiguration UserGuideButton { get; set; }
    public ButtonConfiguration ContactZalrevelButton { get; set; }
    public ButtonConfiguration CustomButton { get; set; }
    public ButtonConfiguration CloseButton { get; set; }
    public ButtonConfiguration DoNotShowAgainButton { get; set; }

    public ButtonConfigurations(string cancelText, string okText, Action action)
    {
      PrimaryButton = new ButtonConfiguration()
      {
        Style = ButtonConfiguration.ButtonStyle.Primary,
        Title = okText,
        Action = wnd => {
          wnd.Close();
          // The window closes before the caller's callback runs.
          action.Invoke();
        }};

      CloseButton = new ButtonConfiguration()
      {
        Style = ButtonConfiguration.ButtonStyle.Primary,
        Title = cancelText,
        Action = wnd => {
          wnd.Close();
        }
      };
    }
  
    public ButtonConfigurations(bool showPrimary = true, bool showContactZalrevel = false, string userGuideURLOrNull = null, ButtonConfiguration customButton = null, bool showDoNotShowAgain = false)
    {
      // The user guide action captures the argument itself; this constructor does not set
      // UserGuideURL.
      UserGuideButton = (String.IsNullOrEmpty(userGuideURLOrNull)) ? null : new ButtonConfiguration() {
        Title = Properties.Resources.WarningButtonUserGuide,
        Action = wnd => {
          wnd.Navigate(userGuideURLOrNull);
        }};

      ContactZalrevelButton = (!showContactZalrevel) ? null : new ButtonConfiguration()
      {
        Title = Properties.Resources.WarningButtonContactZalrevel,
        Action = wnd => {
          wnd.Navigate(CONTACT_ZALREVEL_URL);
        }
      };

      // Action is null because the view model toggles this option through DoNotShowAgain, not
      // through a button action.
      DoNotShowAgainButton = (!showDoNotShowAgain) ? null : new ButtonConfiguration()
      {
        Title = Properties.Resources.WarningButtonDoNotShowAgain,
        Action = null
      };

      if (customButton != null)
      {
        // A primary-style custom button takes the primary slot, and the dismiss button then moves
        // to the custom slot when showPrimary is true. For example, a primary customButton with
        // showPrimary false leaves CustomButton null.
        if(customButton.Style == ButtonConfiguration.ButtonStyle.Primary)
        {
          PrimaryButton = customButton;

          if (showPrimary)
          {
            CustomButton = new ButtonConfiguration()
            {
              Title = Properties.Resources.WarningButtonDismiss,
              Action = wnd => { wnd.Close(); }
            };
          }
        }
        else
        {
            CustomButton = customButton;
        }
      }

      // Still null only when no primary custom button was given; showPrimary false then leaves it
      // null.
      if(PrimaryButton == null)
      {
        PrimaryButton = (!showPrimary) ? null : new ButtonConfiguration()
        {
          Style = ButtonConfiguration.ButtonStyle.Primary,
          Title = Properties.Resources.WarningButtonDismiss,
          Action = wnd => { wnd.Close(); }
        };
      }
    }

    public ButtonConfigurations(string userGuideURLOrNull, ButtonConfiguration customButton)
    {
      // This primary slot opens the contact page and keeps the default Secondary style, while the
      // dismiss button in the contact slot is styled Primary.
      PrimaryButton = new ButtonConfiguration()
      {
        Title = Properties.Resources.WarningButtonContactZalrevel,
        Action = wnd => {
          wnd.Navigate(CONTACT_ZALREVEL_URL);
        }
      };

      UserGuideURL = userGuideURLOrNull;
      UserGuideButton = (String.IsNullOrEmpty(userGuideURLOrNull)) ? null : new ButtonConfiguration()
      {
        Title = Properties.Resources.WarningButtonUserGuide,
        Action = wnd =>
        {
          // Reads the property at click time, so changing UserGuideURL later redirects this
          // button.
          wnd.Navigate(UserGuideURL);
        }
      };

      ContactZalrevelButton = new ButtonConfiguration()  // this is the close button
      {
        Style = ButtonConfiguration.ButtonStyle.Primary,
        Title = Properties.Resources.WarningButtonDismiss,
        Action = wnd =>
        {
          wnd.Close();
        }
      };

      CustomButton = customButton;
    }
  }
}
