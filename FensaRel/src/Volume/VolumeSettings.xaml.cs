/*
 * Volume window that pushes a slider's value to its row only on mouse release, and closes itself
 * once no slider has moved for over five seconds. A timer on a background thread polls the time of
 * the last slider change and marshals the close onto the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FensaRel.ManualDefib;

namespace FensaRel.Volume
{
  /// <summary>
  /// Interaction logic for VolumeSettings.xaml
  /// </summary>
  public partial class VolumeSettings : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow
  {
    public VolumeSettings(Window owner, bool alarms, bool qrs, DefibManager manager)
    {
      Owner = owner;
      DataContext = new VolumeSettingsViewModel(alarms, qrs, manager);

      InitializeComponent();

      PreviewMouseUp += VolumeSettings_PreviewMouseUp;

      //checktimer to see if we need to close the view
      _closeTimer = new System.Threading.Timer(CheckIfClose, null, 5000, 1000);
      Closed += (s, e) => _closeTimer.Dispose();
    }

    private void VolumeSettings_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      // The row's setter runs here rather than on every drag step; the (int) cast truncates, so
      // 6.8 becomes 6.
      if (_changingSlider != null)
      {
        (_changingSlider.DataContext as IndividualVolumeSettingViewModel).UpdateVolume((int)_changingSlider.Value);
        e.Handled = true;
      }
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      _lastTouch = DateTime.Now;
      _changingSlider = sender as Slider;
      e.Handled = true;
    }

    private Slider _changingSlider;
    private System.Threading.Timer _closeTimer;
    DateTime _lastTouch = DateTime.Now;

    private void CheckIfClose(object o)
    {
      try
      {
        var span = (DateTime.Now - _lastTouch);
        // Example: with a last change at t=10 s, ticks at 11 to 15 s keep the window open, and the
        // tick at 16 s closes it.
        if (span > TimeSpan.FromMilliseconds(5000))
        {
          Application.Current.Dispatcher.Invoke(Close);
        }
      }
      catch
      {
      }
    }
  }
}
