// Stand-in for the CtgGUI library's graph view (a UI control; plain stand-in). It draws nothing: the data it
// shows is FensaRel's own CtgGraph_VM, handed in as its DataContext.
using System.Windows;
using System.Windows.Controls;

namespace CtgGUI.Ctg
{
    public class CtgGraph_View : UserControl
    {
        public void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
