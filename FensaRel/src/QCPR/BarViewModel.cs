/*
 * Adds a bar Thickness, 15 by default, which raises a change notice only when the value really
 * changes.
 */
using System.Windows;

namespace FensaRel.QCPR
{
  public class BarViewModel : GraphViewModel
  {
    public double Thickness
    {
      get { return _thickness; }
      set
      {
        if (_thickness == value) return;
        _thickness = value;
        NotifyPropertyChanged("Thickness");
      }
    }
    private double _thickness = 15f;


    public BarViewModel()
    {

    }
  }
}
