/*
 * Describes one warning-window button: its style, image, title and the action it runs on the
 * window.
 */
using System;

namespace FensaRel.Warnings
{
  public class ButtonConfiguration
  {
    public enum ButtonStyle
    {
      Primary,
      Secondary
    }

    public ButtonStyle Style { get; set; } = ButtonStyle.Secondary;
    public string ResourceImage { get; set; }
    public string Title { get; set; }
    public Action<IWarningWindow> Action { get; set; }
  }
}
