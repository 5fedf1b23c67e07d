using System.Windows.Forms;

namespace InstructorApplication;

/// <summary>
/// Lets a Windows Forms control be hosted as a pane.
/// </summary>
interface IWinFormsPane {
    /// <summary>
    /// Control that supplies the pane window
    /// </summary>
    Control Control { get; }
}
