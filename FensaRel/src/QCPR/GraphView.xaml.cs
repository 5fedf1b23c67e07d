/*
 * Passes the control's size to its GraphViewModel on every resize and whenever a new one becomes
 * the data context, so stored points are remapped to pixels.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
  /// <summary>
  /// Interaction logic for GraphView.xaml
  /// </summary>
  public partial class GraphView : UserControl
  {
    public GraphView()
    {
      InitializeComponent();
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (DataContext != null)
      {
        ((DataContext as GraphViewModel)!).OnResize(e.NewSize);
      }

      // The clip follows the new bounds.
      clipRect.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      (e.NewValue as GraphViewModel)?.OnResize(RenderSize);
    }
  }
}
