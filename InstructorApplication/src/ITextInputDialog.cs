/*
 * Text-prompt dialog contract: callers set its strings and Icon, call ShowDialog, then read Input.
 */
using System.Drawing;

namespace InstructorApplication;
public interface ITextInputDialog {
    string Title { get; set; }
    string Question { get; set; }
    string Ok { get; set; }
    string Cancel { get; set; }
    string Input { get; set; }
    Icon Icon { get; set; }
    bool? ShowDialog();
}
