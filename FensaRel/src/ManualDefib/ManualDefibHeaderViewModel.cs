/*
 * Drives a header bar that shows power-on time, clock, date, battery state and a volume button
 * image for whichever of two defib managers reports itself enabled. A one-second DispatcherTimer
 * polls the Windows power status and then raises change notifications for every computed property,
 * so bindings re-read them. Two server-mirrored integer parameters feed the single ImagePath: the
 * alarm volume outside AED mode and the defib monitor volume inside it. Both reach it through
 * value listeners and through SetAEDMode. SetWidth's split depends on the mode, so SetAEDMode must
 * be called first.
 */
using Lleap.Ui.Base;
using Lleap.Ui.Base.Tools;
using NetClientLib;
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FensaRel.Volume;
using ObsaVex;

namespace FensaRel.ManualDefib
{
    public class ManualDefibHeaderViewModel : Base_VM
    {
        /// <summary>
        /// The constructor replaces this list with the two managers in order. TimerText, IsPowerOn
        /// and the volume command all use the first one whose IsEnabled is true.
        /// </summary>
        private List<DefibManager> _managers =new List<DefibManager>();

        private Window _owner;
        private DispatcherTimer _tickTimer;

        protected static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        private bool _aedMode;

        /// <summary>
        /// The defaults 362 and 126 add up to 488, the reference width that SetWidth scales
        /// against.
        /// </summary>
        private double _leftColWidth = 362.0;
        public double LeftColWidth
        {
            get { return _leftColWidth; }
            set { _leftColWidth = value; NotifyPropertyChanged(() => LeftColWidth); }
        }

        private double _rightColWidth = 126.0;
        public double RightColWidth
        {
            get { return _rightColWidth; }
            set { _rightColWidth = value; NotifyPropertyChanged(() => RightColWidth); }
        }

        /// <summary>
        /// Returns an empty string when no manager is enabled.
        /// </summary>
        public string TimerText
        {
            get
            {
                foreach (var m in _managers)
                {
                    if (m.IsEnabled())
                    {
                        // At one hour or more the hours are included, so 1h05m03s shows "01:05:03"
                        // and 4m07s shows "04:07".
                        return m.GetPowerOnTime().TotalHours >= 1 ? m.GetPowerOnTime().ToString(@"hh\:mm\:ss") : m.GetPowerOnTime().ToString(@"mm\:ss");
                    }
                }
                return "";
            }
        }

        public string TimeText { get { return DateTime.Now.ToShortTimeString(); } }
        public string DateText { get { return DateTime.Now.ToShortDateString(); } }
        /// <summary>
        /// With no system battery this reports 100% and a full 26-unit bar, so the display looks
        /// like mains power.
        /// </summary>
        public string BatteryPercentText { get { return HasBattery ? _batteryLevel.ToString("D") + "%" : "100%"; } }
        /// <summary>
        /// Maps 0–100 percent onto a height of 0–26; for example, 50% gives 13.
        /// </summary>
        public double BatteryValueHeight { get { return HasBattery ? _batteryLevel * 26.0 / 100.0 : 26.0; } }

        private bool _hasBattery = false;
        private bool _batteryCharging = false;
        private int _batteryLevel = 100;

        /// <summary>
        /// A machine without a battery is shown as charging.
        /// </summary>
        public bool IsCharging { get { return HasBattery ? _batteryCharging : true; } }
        public bool HasBattery { get { return _hasBattery; } }
        /// <summary>
        /// Reports false when no manager is enabled.
        /// </summary>
        public bool IsPowerOn
        {
            get
            {
                foreach (var m in _managers)
                {
                    if (m.IsEnabled())
                    {
                        return m.PowerIsOn();
                    }
                }
                return false;
            }
        }

        public ManualDefibHeaderViewModel(DefibManager manager1, DefibManager manager2, Window owner)
        {
            _owner = owner;

            _managers = new List<DefibManager> { manager1, manager2 };

            // Because the timer is created on the constructing thread's dispatcher, Tick runs
            // there.
            _tickTimer = new DispatcherTimer();
            _tickTimer.Interval = TimeSpan.FromSeconds(1);
            _tickTimer.Tick += _tickTimer_Tick;
            _tickTimer.Start();

            var pMaker = ParameterMaker.sGet();
            _alarmVolume = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(ParameterListName, "alarmVolume", ParameterType.k_INT);
            // Changes arriving in AED mode are ignored, so the image only follows the volume for
            // the current mode.
            _alarmVolume.AddValueListener((o, e) => {
                if (!_aedMode)
                {
                    AlarmsVolume = _alarmVolume.paramValue;
                }
            });
            _defibMonitorVolume = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(ParameterListName, "defibMonitorVolume", ParameterType.k_INT);
            _defibMonitorVolume.AddValueListener((o, e) => {
                if (_aedMode)
                {
                    MetronomeVol = _defibMonitorVolume.paramValue;
                }
            });
            // _aedMode is still false at this point, so this takes the alarm-volume branch;
            // SetAEDMode later loads the other value.
            if (_aedMode)
            {
                MetronomeVol = _defibMonitorVolume.paramValue;
            }
            else
            {
                AlarmsVolume = _alarmVolume.paramValue;
            }

        }

        /// <summary>
        /// Battery fields change only when a system battery exists, and nothing sets _hasBattery
        /// back to false. BatteryLifePercent is a 0–1 fraction, so 0.737 becomes 73 after
        /// truncation.
        /// </summary>
        void _tickTimer_Tick(object sender, EventArgs e)
        {
            var pws = System.Windows.Forms.SystemInformation.PowerStatus;
            if (pws.BatteryChargeStatus != System.Windows.Forms.BatteryChargeStatus.NoSystemBattery)
            {
                _hasBattery = true;
                if (pws.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                {
                    _batteryCharging = true;
                    _batteryLevel = (int)(pws.BatteryLifePercent * 100.0f);
                }
                else
                {
                    _batteryCharging = false;
                    _batteryLevel = (int)(pws.BatteryLifePercent * 100.0f);
                }
            }


            // The computed properties have no setters, so every tick must announce all of them for
            // the view to refresh.
            NotifyPropertyChanged(() => TimerText);
            NotifyPropertyChanged(() => TimeText);
            NotifyPropertyChanged(() => DateText);
            NotifyPropertyChanged(() => BatteryPercentText);
            NotifyPropertyChanged(() => BatteryValueHeight);
            NotifyPropertyChanged(() => IsCharging);
            NotifyPropertyChanged(() => HasBattery);
            NotifyPropertyChanged(() => IsPowerOn);
        }

        /// <summary>
        /// Outside AED mode the width is split 362:126, so w = 976 gives 724 and 252. In AED mode
        /// the left column takes the whole width.
        /// </summary>
        public void SetWidth(double w)
        {
            if (!_aedMode)
            {
                LeftColWidth = w * 362 / 488.0;
                RightColWidth = w * 126 / 488.0;
            }
            else
            {
                LeftColWidth = w;
                RightColWidth = 0;
            }
        }

        /// <summary>
        /// Re-reads the parameter for the new mode so the button image switches at once rather than
        /// waiting for a listener.
        /// </summary>
        public void SetAEDMode(bool b)
        {
            _aedMode = b;
            if (_aedMode)
            {
                MetronomeVol = _defibMonitorVolume.paramValue;
            }
            else
            {
                AlarmsVolume = _alarmVolume.paramValue;
            }
        }

        private Volume.VolumeSettings _volumeDialog;

        /// <summary>
        /// Each get builds a new RelayCommand. It opens a modal VolumeSettings for the first
        /// enabled manager and places it at the owner's top-right corner. If no manager is enabled,
        /// no dialog is opened.
        /// </summary>
        public ICommand SetAlarmVolumeCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    foreach (var m in _managers)
                    {
                        if (m.IsEnabled())
                        {
                            _volumeDialog = new Volume.VolumeSettings(_owner, !_aedMode, !_aedMode, m);
                            _volumeDialog.WindowStartupLocation = WindowStartupLocation.Manual;
                            _volumeDialog.Left = _owner.Left + _owner.Width - _volumeDialog.Width;
                            _volumeDialog.Top = _owner.Top;

                            // Moving the mouse off the dialog closes it, which ends ShowDialog
                            // below.
                            _volumeDialog.MouseLeave += (sender, e) =>
                            {
                                _volumeDialog.Close();
                                _volumeDialog = null;
                                e.Handled = true;
                            };
                            break;
                        }
                    }
                    if (_volumeDialog != null)
                        _volumeDialog.ShowDialog();
                    // Cleared after ShowDialog returns, so the next execution starts without a
                    // dialog.
                    _volumeDialog = null;
                });
            }
        }

        /// <summary>
        /// Both volume setters write here, so whichever volume was set last decides the image.
        /// </summary>
        BitmapImage imagePath;
        public BitmapImage ImagePath
        {
            get
            {
                return imagePath;
            }
            set {
                imagePath = value;
                NotifyPropertyChanged("ImagePath");
            }
        }
        private int i_alarmVolume;
        public int AlarmsVolume
        {
            get { return i_alarmVolume; }
            set
            {
                i_alarmVolume = value;
                SetAlarmVolumeImage();
                NotifyPropertyChanged(() => AlarmsVolume);
            }
        }

        private int i_metronomeVol;
        public int MetronomeVol
        {
            get { return i_metronomeVol; }
            set
            {
                i_metronomeVol = value;
                SetMetronomeVolumeImage();
                NotifyPropertyChanged(() => MetronomeVol);
            }
        }

        public void SetMetronomeVolumeImage()
        {
           
            // Each possible volume value needs a matching resource; for example, volume 3 loads
            // volume-button3.png.
            string uri = "pack://application:,,,/FensaRel;component/Resources/volume-button"+ i_metronomeVol.ToString()+".png";
            ImagePath = new BitmapImage(new Uri(@uri));
        }
        public void SetAlarmVolumeImage()
        {

            // Same scheme with the alarm-volume-button prefix; for example, alarm volume 2 loads
            // alarm-volume-button2.png.
            string uri = "pack://application:,,,/FensaRel;component/Resources/alarm-volume-button" +i_alarmVolume.ToString()+".png";
           
            ImagePath = new BitmapImage(new Uri(@uri));
        }
        /// <summary>
        /// Both are created in the constructor from ParameterMaker and read again by SetAEDMode.
        /// </summary>
        protected ParameterDocValue<int> _alarmVolume;
        protected ParameterDocValue<int> _defibMonitorVolume;
    }
}
