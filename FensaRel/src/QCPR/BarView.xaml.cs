/*
 * Keeps the view model's pixel layout in step with the control by passing the current size to
 * OnResize on each resize and each new data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
  /// <summary>
  /// Interaction logic for BarView.xaml
  /// </summary>
  public partial class BarView : UserControl
  {
    public BarView()
    {
      InitializeComponent();
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (DataContext != null)
      {
        ((DataContext as BarViewModel)!).OnResize(e.NewSize);
      }

      // Clips drawing to the control's own bounds, so bars taller than the control are cut off.
      clipRect.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      (e.NewValue as BarViewModel)?.OnResize(RenderSize);
    }
  }
}
