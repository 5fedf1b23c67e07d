/*
 * Passes the control's size to its HandsOffViewModel on every resize and whenever one becomes the
 * data context, remapping its stored points. It also keeps the clip rectangle matching the
 * control's bounds.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
  /// <summary>
  /// Interaction logic for HandsOffHistory.xaml
  /// </summary>
  public partial class HandsOffHistory : UserControl
  {
    public HandsOffHistory()
    {
      InitializeComponent();
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (DataContext != null)
      {
        ((DataContext as HandsOffViewModel)!).OnResize(e.NewSize);
      }

      clipRect.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      (e.NewValue as HandsOffViewModel)?.OnResize(RenderSize);
    }
  }
}
