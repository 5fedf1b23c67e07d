/*
 * Exposes a defibrillator manager's state to a panel of main-menu buttons and turns button presses
 * into calls on that manager. Most flags are worked out from the manager each time they are read.
 * The constructor hooks the manager's change callback and its QCPR event so that bound views
 * re-read those flags. An AED manager hides the media and alarm buttons and shows volume. Each
 * command property forwards its press to the manager.
 */
using Lleap.Ui.Base.Tools;
using System.Windows;

namespace FensaRel.ManualDefib
{
    public class DefibMainMenuButtonsViewModel : Base_VM
    {
        private DefibManager _defibManager;
        private Window _owner;
        private bool _isVertical = true;
        private bool _isMediaVisible = true;

        /// <summary>
        /// funcs must not be null, because the constructor subscribes to it directly, unlike the
        /// getters, which check for null.
        /// </summary>
        public DefibMainMenuButtonsViewModel(DefibManager funcs, bool isVertical, Window owner)
        {
            _owner = owner;
            _isVertical = isVertical;
            // Media starts hidden for an AED manager, and after that only the setter changes it.
            // The change callback re-raises the notification but does not recompute the value.
            _isMediaVisible = !(funcs is AED.AEDDefibManager);
            _defibManager = funcs;

            // The event's bool argument is ignored; the view re-reads IsQCPRFeedbackShown from the
            // manager instead.
            _defibManager.QCPRFeedbackShown += b => NotifyPropertyChanged(nameof(IsQCPRFeedbackShown));
            // Every manager change re-notifies this fixed set of properties.
            // IsQCPRFeedbackPossible, IsVolumeVisible and IsVertical are not in it, so this
            // callback never refreshes them.
            _defibManager.AddDefibChangeCallback(() =>
            {
                NotifyPropertyChanged(() => IsPowerOn);
                NotifyPropertyChanged(() => Is12LeadVisible);
                NotifyPropertyChanged(() => IsNBPVisible);
                NotifyPropertyChanged(() => IsAlarmsVisible);
                NotifyPropertyChanged(() => IsMetronomeOn);
                NotifyPropertyChanged(() => IsMediaVisible);
                NotifyPropertyChanged(() => IsQCPRFeedbackEnabled);
            });
        }

        public bool IsVertical
        {
            get { return _isVertical; }
        }

        public bool IsVolumeVisible
        {
            get { return _defibManager is AED.AEDDefibManager; }
        }
        
        public bool IsMediaVisible
        {
            get { return _isMediaVisible; }
            set
            {
                _isMediaVisible = value;
                NotifyPropertyChanged(() => IsMediaVisible);
            }
        }       

        public bool IsNBPVisible
        {
            // NBP shows only while the manager reports an NBP device attached, and is false for a
            // null manager.
            get { return _defibManager != null && _defibManager.IsNBPAttached(); }
        }

        public bool IsAlarmsVisible
        {
            // Unlike most getters this needs no null check, since a null manager is not an AED and
            // so gives true.
            get { return !(_defibManager is AED.AEDDefibManager); }
        }

        public bool Is12LeadVisible
        {
            // Example: a non-AED manager with pads attached but no 12 leads still shows the
            // 12-lead button, while an AED never does, whatever is attached.
            get { return _defibManager != null && !(_defibManager is AED.AEDDefibManager) && (_defibManager.IsMonitor12LeadsAttached() || _defibManager.IsMonitorPadsAttached()); }
        }

        public bool IsPowerOn
        {
            get { return _defibManager != null && _defibManager.PowerIsOn(); }
        }

        public bool IsMetronomeOn
        {
            get { return _defibManager != null && _defibManager.IsMetronomeOn(); }
        }

        public bool IsQCPRFeedbackPossible
        {
            get { return _defibManager != null && _defibManager.IsQCPRFeedbackPossible; }
        }

        public bool IsQCPRFeedbackEnabled
        {
            // Enabled needs both pads attached and power on, and is worked out apart from
            // IsQCPRFeedbackPossible.
            get { return _defibManager != null && (_defibManager.IsPadsAttached() && _defibManager.PowerIsOn()); }
        }

        public bool IsQCPRFeedbackShown
        {
            get { return _defibManager != null && _defibManager.IsQCPRFeedbackShown; }
        }

        public System.Windows.Input.ICommand NBPButtonCommand
        {
            get
            {
                // Each read builds a new RelayCommand, and the null-conditional call makes a press
                // do nothing when there is no manager.
                return new RelayCommand(o => { _defibManager?.TriggerNBP(); });
            }
        }

        public System.Windows.Input.ICommand SettingsButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerSettings(); });
            }
        }
        
        public System.Windows.Input.ICommand PrintButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerPrint(); });
            }
        }

        public System.Windows.Input.ICommand ScreenshotButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerScreenshot(); });
            }
        }
        
        public System.Windows.Input.ICommand MediaButtonCommand
        {
            get
            {
                // The media, X-ray and lab commands always pass true, so these buttons only open
                // their views and never close them.
                return new RelayCommand(o => { _defibManager?.TriggerShowMedia(true); });
            }
        }

        public System.Windows.Input.ICommand XRayButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerShowXRay(true); });
            }
        }

        public System.Windows.Input.ICommand LabButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerShowLabs(true); });
            }
        }

        public System.Windows.Input.ICommand TwelveLeadButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.Trigger12Lead(); });
            }
        }

        public System.Windows.Input.ICommand MetronomeButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.ToggleMetronome(); });
            }
        }

        public System.Windows.Input.ICommand AlarmPauseButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerAlarmPause(); });
            }
        }

        public System.Windows.Input.ICommand AlarmOffButtonCommand
        {
            get
            {
                return new RelayCommand(o => { _defibManager?.TriggerAlarmOff(); });
            }
        }

        public System.Windows.Input.ICommand QCPRFeedbackButtonCommand
        {
            get
            {
                // Acts as a toggle by passing the negation of the current shown state. Example: if
                // feedback is shown, the press calls TriggerShowQCPRFeedback(false).
                return new RelayCommand(o => { _defibManager?.TriggerShowQCPRFeedback(!(_defibManager?.IsQCPRFeedbackShown ?? false)); });
            }
        }
    }
}
