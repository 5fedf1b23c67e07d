/*
 * View model for one volume row, holding a title, an icon and an integer volume shown as two-digit
 * text. UpdateVolume notifies the view and passes the value to the caller-supplied setter, while
 * the Volume setter only notifies.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using FensaRel.Framework;
using ObsaVex;
using NetParamLibCS;

namespace FensaRel.Volume
{
  public class IndividualVolumeSettingViewModel : Base_VM
  {
    public string Title { get; set; }
    public BitmapImage Icon { get; set; }

    private Action<int> _volSetter;

    public int _volume;
    public int Volume
    {
      get { return _volume; }
      set
      {
        _volume = value;
        this.NotifyPropertyChanged(() => Volume);
        this.NotifyPropertyChanged(() => VolumeText);
      }
    }

    public string VolumeText
    {
      // 4 shows as "04", 12 as "12".
      get { return _volume.ToString("D2"); }
      set
      {
        int vol = 0;
        // Unparsable text is ignored, leaving the volume unchanged.
        if (Int32.TryParse(value, out vol))
        {
          UpdateVolume(vol);
        }
      }
    }

    public void UpdateVolume(int volume)
    {
      _volume = volume;
      this.NotifyPropertyChanged(() => Volume);
      this.NotifyPropertyChanged(() => VolumeText);
      if (_volSetter != null)
        _volSetter(volume);
    }

    public IndividualVolumeSettingViewModel()
    {
      Title = "TestTitle";
      var uri = new Uri("pack://application:,,,/FensaRel;component/Resources/volume-alarms.png");
      Icon = new BitmapImage(uri);
      Volume = 4;
    }

    public IndividualVolumeSettingViewModel(String title, String icon, Action<int> volumeSetter)
    {
      // The icon path is appended to the pack URI prefix, so it must begin with a slash; Volume
      // stays 0 until set.
      BitmapImage icn = new BitmapImage(new Uri("pack://application:,,," + icon));
      Icon = icn;
      Title = title;
      _volSetter = volumeSetter;
    }

  }
}
