/*
 * Builds the rows of the volume window: alarm and QRS rows bound to mirrored integer parameters in
 * a shared parameter list, and a defib monitor row bound to the DefibManager. Each row's setter
 * writes its value back to its source. Parameter listeners push outside changes into the rows
 * through Volume, which does not call the setter again. Rows exist only when requested or, for the
 * defib monitor, when a manager is given, and each is seeded with its source's current value at
 * the end.
 */
using System.ComponentModel;
using FensaRel.ManualDefib;
using ObsaVex;
using NetClientLib;
using NetParamLibCS;
using ObsaVex;
using FensaRel.Framework;
using System.Linq.Expressions;

namespace FensaRel.Volume
{
  public class VolumeSettingsViewModel : Base_VM
  {
    public IndividualVolumeSettingViewModel AlarmsVolume { get; set; }
    public IndividualVolumeSettingViewModel QRSVolume { get; set; }
    public IndividualVolumeSettingViewModel DefibMonitorVolume { get; set; }

    protected ParameterDocValue<int> _alarmVolume;
    protected ParameterDocValue<int> _qrsVolume;

    protected DefibManager _defibManager;

    public VolumeSettingsViewModel(bool alarms, bool qrs, DefibManager defibManager)
    {
      _defibManager = defibManager;
      var pm = ParameterMaker.sGet();
      _alarmVolume = (ParameterDocValue<int>)pm.createServerMirrorParameter(VolumeSettingsViewModel.ParameterListName, "alarmVolume", ParameterType.PARAM_UINT32);
      // Rows are created only after both listeners are registered, and a row that was not
      // requested stays null, so the listener checks before writing.
      _alarmVolume.AddValueListener(delegate (object o, PropertyChangedEventArgs e)
      {
        if (AlarmsVolume != null)
          AlarmsVolume.Volume = _alarmVolume.paramValue;
      });

      _qrsVolume = (ParameterDocValue<int>)pm.createServerMirrorParameter(VolumeSettingsViewModel.ParameterListName, "qrsVolume", ParameterType.PARAM_UINT32);
      _qrsVolume.AddValueListener(delegate (object o, PropertyChangedEventArgs e)
      {
        if (QRSVolume != null)
          QRSVolume.Volume = _qrsVolume.paramValue;
      });

      if (alarms)
      {
        AlarmsVolume = new IndividualVolumeSettingViewModel(Properties.Resources.Volume_Alarms, "/FensaRel;component/Resources/volume-alarms.png", delegate (int vol)
        {
          _alarmVolume.paramValue = vol;
        });
      }

      if (qrs)
      {
        QRSVolume = new IndividualVolumeSettingViewModel(Properties.Resources.Volume_QRS, "/FensaRel;component/Resources/volume-qrs.png", delegate (int vol)
        {
          _qrsVolume.paramValue = vol;
        });
      }

      if (_defibManager != null)
        DefibMonitorVolume = new IndividualVolumeSettingViewModel(Properties.Resources.Volume_DefibMonitor, "/FensaRel;component/Resources/volume-defibmonitor.png", delegate (int vol)
        {
          _defibManager.DefibMonitorVolume = vol;
        });

      if (AlarmsVolume != null)
        AlarmsVolume.Volume = _alarmVolume.paramValue;

      if (QRSVolume != null)
        QRSVolume.Volume = _qrsVolume.paramValue;

      if (DefibMonitorVolume != null)
        DefibMonitorVolume.Volume = _defibManager.DefibMonitorVolume;
    }

    /// <summary>
    /// Parameter list name shared by both mirrored volume parameters; the static initializer runs
    /// before the first instance is built.
    /// </summary>
    protected static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
  }
}
