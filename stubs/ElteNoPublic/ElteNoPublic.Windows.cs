// Stand-in for the outside library ElteNoPublic (more of it: its window base, UI; plain stand-in). ElteNoPublic's
// name for Lleap.Ui.Base's window base, as for its user controls.
namespace ElteNoPublic.Base.Windows
{
    /// <summary>ElteNoPublic's name for Lleap.Ui.Base's window base.</summary>
    public partial class LleapBaseWindow : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow
    {
    }
}
