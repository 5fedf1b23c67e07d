/*
 * View model for a warning window. It holds a fixed severity, title, text, image and button set,
 * plus commands that run each button's action against WindowAccess, which the window assigns to
 * itself.
 */
using System;
using System.Windows.Input;

namespace FensaRel.Warnings
{
  public class WarningWindowViewModel : Base_VM
  {
    public enum WarningSeverity
    {
      Info,
      Warning,
      Error
    }

    public string Id { get; internal set; }
    public WarningSeverity Severity { get; }
    public string Title { get; }
    public string Text { get; }
    public bool AllowClose { get; }
    public ButtonConfigurations Buttons { get; }
    public string ResourceImage { get; }

    public IWarningWindow WindowAccess { get; set; }

    public ICommand PrimaryButtonCommand
    {
      get
      {
        // Each read builds a new command; the button slot must be non-null when it runs, since its
        // Action is called without a check.
        return new RelayCommand(o => {
          this.Buttons.PrimaryButton.Action(WindowAccess);
        });
      }
    }
    
    public ICommand UserGuideButtonCommand
    {
      get
      {
        return new RelayCommand(o => {
          this.Buttons.UserGuideButton.Action(WindowAccess);
        });
      }
    }
    
    public ICommand ContactZalrevelButtonCommand
    {
      get
      {
        return new RelayCommand(o => {
          this.Buttons.ContactZalrevelButton.Action(WindowAccess);
        });
      }
    }
    
    public ICommand CustomButtonCommand
    {
      get
      {
        return new RelayCommand(o => {
          this.Buttons.CustomButton.Action(WindowAccess);
        });
      }
    }

    public ICommand CloseButtonCommand
    {
      get
      {
        return new RelayCommand(o => {
          this.Buttons.CloseButton.Action(WindowAccess);
        });
      }
    }

    public ICommand DoNotShowAgainButtonCommand
    {
      get {
        return new RelayCommand(o => {
          // Only a boxed bool true as the parameter turns the option on; the string "True" counts
          // as false.
          WindowAccess.DoNotShowAgain(o.Equals(true));
        });
      }
    }

    /// <summary>
    /// Id is left unset here; the window fills it from its tag when empty.
    /// </summary>
    public WarningWindowViewModel(WarningSeverity severity, string title, string text, ButtonConfigurations buttons, string resourceImageOrNull = null, bool allowClose = false)
    {
      this.Severity = severity;
      this.Title = title;
      this.Text = text;
      this.Buttons = buttons;
      this.ResourceImage = resourceImageOrNull;
      this.AllowClose = allowClose;
    }
  }
}
