/*
 * Tracks blood loss against a user-chosen alert threshold, drives a countdown to that threshold
 * and a red colouring, and raises the alert once it is reached. A System.Threading.Timer started
 * in the constructor ticks every second on a thread-pool thread. Each tick re-notifies the derived
 * estimate and brush properties so bindings recompute them. When the loss reaches the threshold
 * while the alert is armed, the tick logs instructor feedback, runs BloodLossAlertAction, flashes
 * AlertButtonTwinkle for five seconds, and opens BloodLossAlertWindow on the UI thread.
 * BloodLossAlertCommand arms the alert; cancelling it, or any drop in BloodLossMl, disarms it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ElteNoPublic.Tools;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;
using FensaRel.Properties;
using ObsaVex;
using NetClientLib;
using NetRpcLib;
using static SapsCommonResources.Translator;
using Application = System.Windows.Application;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    public class BloodLossViewModel : PropertyChangedBase
    {
        /// <summary>
        /// With a one-second period, successive ticks normally fall in different wall-clock
        /// seconds, so the parity test in OnTick flips AlertButtonTwinkle on every tick.
        /// </summary>
        private const int TICK_PERIOD_MS = 1000;  // CAUTION: Do not modify this (colors are timed intelligently on second counter)
        /// <summary>
        /// DateTime.MinValue means no flash is pending. A trigger sets this to now plus five
        /// seconds.
        /// </summary>
        private DateTime _endBloodLossAlert = DateTime.MinValue;
        /// <summary>
        /// Reset only when the settings dialog is accepted. It stays true after firing, so the log
        /// entry, callback and dialog happen once per arming.
        /// </summary>
        private bool _attentionHasBeenTriggered = false;
        private System.Threading.Timer  _tickTimer;
        private string _toolTip;
        private bool _showBleedingRate = false;
        private int _bloodTankLossMl = 0;
        private int _bloodLossMl = 0;
        private int _bleedingRateMlPerMin = 0;
        private int _filledBloodVolumeMl = 0;
        private bool _showBloodLossAlertSettings = false;
        private Brush _defaultBrush = new SolidColorBrush(Colors.Black);
        private Brush _alertBrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Threshold used until the user picks one in the settings dialog.
        /// </summary>
        private int _bloodLossAlertMl = 1000;
        private System.Action _bloodLossAlertAction;
        private bool _showBloodLossAlertEstimate = true;
        private bool _alertButtonTwinkle;

        public string Tooltip
        {
            get => _toolTip;
            set
            {
                _toolTip = value;
                NotifyPropertyChanged("Tooltip");
            }
        }

        public bool ShowBleedingRate
        {
            get => _showBleedingRate;
            set
            {
                _showBleedingRate = value;
                NotifyPropertyChanged("ShowBleedingRate");
            }
        }

        public int BloodTankLossMl
        {
            get => _bloodTankLossMl;
            set
            {
                _bloodTankLossMl = value;
                NotifyPropertyChanged("BloodTankLossMl");
            }
        }

        public int  BloodLossMl
        {
            get => _bloodLossMl;
            set
            {
                if (value < _bloodLossMl)  // Blood replenished
                {
                    ShowBloodLossAlertSettings = false;
                    ShowBloodLossAlertEstimate = false;
                }

                _bloodLossMl = value;
                NotifyPropertyChanged("BloodLossMl");
            }
        }

        public int BleedingRateMlPerMin
        {
            get => _bleedingRateMlPerMin;
            set
            {
                _bleedingRateMlPerMin = value;
                NotifyPropertyChanged("BleedingRateMlPerMin");
            }
        }

        public int FilledBloodVolumeMl
        {
            get => _filledBloodVolumeMl;
            set
            {
                _filledBloodVolumeMl = value;
                NotifyPropertyChanged("FilledBloodVolumeMl");
            }
        }

        public int BloodLossAlertMl
        {
            get => _bloodLossAlertMl;
            set
            {
                _bloodLossAlertMl = value;
                // The estimate properties derive from the threshold, so they are re-announced here
                // together with it.
                NotifyPropertyChanged("BloodLossAlertMl");
                NotifyPropertyChanged("BloodLossAlertEstimate");
                NotifyPropertyChanged("BloodLossAlertEstimateSeconds");
                NotifyPropertyChanged("BloodLossAlertEstimateBelowMinute");
            }
        }

        /// <summary>
        /// Red only when the alert is armed and the loss is at or above the threshold. With a
        /// threshold of 1000, a loss of 1000 gives red and a loss of 999 gives black. Each tick
        /// re-notifies this property.
        /// </summary>
        public Brush BloodLossAlertBrush
        {
            get
            {
                if ((BloodLossMl < BloodLossAlertMl) || (! ShowBloodLossAlertSettings))
                {
                    return _defaultBrush;
                }
                else
                {
                    return _alertBrush;
                }
            }
        }

        public bool ShowBloodLossAlertEstimate
        {
            get => _showBloodLossAlertEstimate;
            set
            {
                _showBloodLossAlertEstimate = value;
                NotifyPropertyChanged("ShowBloodLossAlertEstimate");
            }
        }

        public bool ShowBloodLossAlertSettings
        {
            get => _showBloodLossAlertSettings;
            set
            {
                _showBloodLossAlertSettings = value;
                NotifyPropertyChanged("ShowBloodLossAlertSettings");
                NotifyPropertyChanged("BloodLossAlertBrush");
            }
        }

        public int BloodLossAlertEstimate
        {
            // For example, 150 seconds gives 2.
            get => BloodLossAlertEstimateSeconds/60;  // Rounds down
        }

        /// <summary>
        /// Reading this property also sets ShowBloodLossAlertEstimate, so every re-evaluation,
        /// including the one triggered each tick, keeps the estimate's visibility in step. It
        /// returns 0 and hides the estimate when the alert is unarmed or the rate is zero or below.
        /// </summary>
        public int BloodLossAlertEstimateSeconds
        {
            get
            {
                if ((BleedingRateMlPerMin <= 0) || (! ShowBloodLossAlertSettings))
                {
                    ShowBloodLossAlertEstimate = false;
                    return 0;
                }
                else
                {
                    ShowBloodLossAlertEstimate = true;
                    // Seconds left at the current rate, truncated toward zero by the cast. With a
                    // threshold of 1000, a loss of 700 and a rate of 120, this gives 300 × 60 /
                    // 120 = 150 seconds. A loss already past the threshold gives a negative
                    // result, which is clamped below.
                    int calculatedValue = (int)(((BloodLossAlertMl - BloodLossMl) * 60.0) / BleedingRateMlPerMin); // remaining time in s
                    if (calculatedValue < 0)
                    {
                        calculatedValue = 0;
                    }

                    return calculatedValue;
                }
            }
        }

        public bool BloodLossAlertEstimateBelowMinute
        {
            get
            {
                // True at 90 seconds or less, which includes the 0 returned when the alert is
                // unarmed or the rate is zero.
                return (BloodLossAlertEstimateSeconds <= 90);
            }
        }
        
        public System.Action BloodLossAlertAction
        {
            get => _bloodLossAlertAction;
            set
            {
                _bloodLossAlertAction = value;
                NotifyPropertyChanged("BloodLossAlertAction");
            }
        }

        public ICommand BloodLossAlertCommand
        {
            get
            {
                // Opens the settings window with the current figures. Accepting it makes
                // SelectedChoice the new threshold, arms the alert, shows the estimate only for a
                // positive rate, and re-enables the one-shot trigger. Any other result disarms the
                // alert. Exceptions are logged and not rethrown.
                return new RelayCommand(o =>
                {
                    try
                    {
                        var win = new BloodLossAlertSettingWindow();
                        // The ?? false treats a null dialog result the same as a cancel.
                        if (win.ShowDialog(_filledBloodVolumeMl, 
                                           _bloodLossMl, 
                                           _bleedingRateMlPerMin, 
                                           BloodLossAlertMl,
                                           BloodTankLossMl) ?? false)
                        {
                            BloodLossAlertMl = win.ViewModel.SelectedChoice;
                            ShowBloodLossAlertSettings = true;
                            ShowBloodLossAlertEstimate = BleedingRateMlPerMin > 0;
                            _attentionHasBeenTriggered = false;
                        }
                        else
                        {
                            ShowBloodLossAlertSettings = false;
                            ShowBloodLossAlertEstimate = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error setting blood loss alert");
                    }
                });
            }
        }

        public bool AlertButtonTwinkle
        {
            get => _alertButtonTwinkle;
            set
            {
                // Raises a notification only on an actual change, so the repeated writes of false
                // on every tick stay silent.
                if (_alertButtonTwinkle != value)
                {
                    _alertButtonTwinkle = value;
                    NotifyPropertyChanged("AlertButtonTwinkle");
                }
            }
        }

        public BloodLossViewModel()
        {
            // The first tick and the period are both one second.
            _tickTimer = new System.Threading.Timer(OnTick, null, TICK_PERIOD_MS, TICK_PERIOD_MS);
            // Sets the tooltip only once the configuration is ready, and only for a virtual
            // manikin. Any exception is swallowed, which leaves Tooltip null.
            try
            {
                if (SessionManager.get().IsConfigReady())
                {
                    Tooltip = SessionManager.get().IsVirtualManikin
                        ? Resources.VirtualBloodlossDisclaimer
                        : null;
                }
            }
            catch
            {
                // ignored
            }
        }
        private void OnTick(object o)
        {
            // Loss and rate setters do not announce these properties, so this per-second
            // notification is what refreshes the countdown.
            NotifyPropertyChanged("BloodLossAlertEstimate");
            NotifyPropertyChanged("BloodLossAlertEstimateSeconds");
            NotifyPropertyChanged("BloodLossAlertEstimateBelowMinute");
            if ((BloodLossMl >= BloodLossAlertMl) && ShowBloodLossAlertSettings)
            {
                if (! _attentionHasBeenTriggered)
                {
                    _attentionHasBeenTriggered = true;
                    // The argument name matches the placeholder in the translated message text.
                    LogArgument[] logArguments = new LogArgument[] {new LogArgument() { name = "AlertVolumeML", value = BloodLossAlertMl.ToString(),  }};
                    NetClientManager.sGet().logInstructorFeedback(gettextTranslate("Blood loss alerted at {AlertVolumeML} ml"), logArguments);
                    ShowBloodLossAlertEstimate = false;
                    // Opens the five-second window during which the alert button flashes.
                    _endBloodLossAlert = DateTime.Now + new TimeSpan(0, 0, 0, 5, 0);
                    if (BloodLossAlertAction != null)
                    {
                        // Runs on the timer thread, before the dialog is opened.
                        BloodLossAlertAction();
                    }

                    // Invoke blocks this timer callback until the dialog closes. Later ticks still
                    // run on other pool threads in the meantime, and the flag set above keeps them
                    // from opening a second dialog.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            BloodLossAlertWindow win = new BloodLossAlertWindow()
                            {
                                Owner = Application.Current.MainWindow
                            };
                            // Cancel reopens the settings dialog so a new threshold can be chosen.
                            // OK leaves the alert armed but already fired.
                            if (win.ShowDialog(BloodLossAlertMl) == false)
                            {
                                BloodLossAlertCommand.Execute(null);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error showing blood loss alert");
                        }
                    });
                }

                if (DateTime.Now < _endBloodLossAlert)
                {
                    AlertButtonTwinkle = (DateTime.Now.Second % 2) == 0;
                }
                else
                {
                    AlertButtonTwinkle = false;
                }
            }
            else
            {
                AlertButtonTwinkle = false;
            }

            // Refreshed every tick, because changes to BloodLossMl do not announce the brush.
            NotifyPropertyChanged("BloodLossAlertBrush");
        }
    }
}
