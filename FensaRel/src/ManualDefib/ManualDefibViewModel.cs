/*
 * Presents a defibrillator simulation to a WPF view by wrapping a ManualDefibManager. Most
 * properties read their value from the manager on each get, and the commands pass button presses
 * and menu picks on to it, usually after checking that it exists and, for value setters, that
 * power is on. The manager calls OnDefibChanged and OnSessionChanged through callbacks registered
 * in the constructor. OnDefibChanged raises change notifications for the derived properties and
 * recomputes the default buttons. A separate 500 ms timer refreshes the clocks, the blinking
 * indicators and the lead menu, because those change with time rather than with manager callbacks.
 * SetupParameters must run before the charge and shock commands act, because IsPaused reports true
 * until it creates the pause parameter.
 */
using System;
using System.Windows.Input;
using FensaRel.Properties;
using Lleap.Ui.Base.Tools;
using NetClientLib;
using NetParamLibCS;
using ObsaVex;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace FensaRel.ManualDefib
{
    /// <summary>
    /// Derives from Base_VM, whose NotifyPropertyChanged the setters and refresh methods call with
    /// lambda property selectors; SetupParameters overrides the base hook that connects to the
    /// shared parameter system.
    /// </summary>
    public class ManualDefibViewModel : Base_VM
    {
        /// <summary>
        /// Set once in the constructor and not reassigned in this class; nearly every property and
        /// command reads through it.
        /// </summary>
        private ManualDefibManager _defibManager;

        /// <summary>
        /// Button bar view model built in the constructor with the same manager; OnSessionChanged
        /// keeps its IsMediaVisible in step with the manager's media-button setting.
        /// </summary>
        private DefibMainMenuButtonsViewModel _DefibMainMenu;
        public DefibMainMenuButtonsViewModel DefibMainMenu { get { return _DefibMainMenu; } }

        /// <summary>
        /// Marks the charge button as default; only ClearAllDefaultButtons and OnDefibChanged write
        /// it, and OnDefibChanged sets it only in the Ready state.
        /// </summary>
        private bool _IsChargeDefault = false;
        public bool IsChargeDefault
        {
            get { return _IsChargeDefault; }
            set { _IsChargeDefault = value; NotifyPropertyChanged(() => IsChargeDefault); }
        }

       
        /// <summary>
        /// Marks the shock button as default; OnDefibChanged copies it from the manager right after
        /// clearing both flags.
        /// </summary>
        private bool _IsShockDefault = false;
        public bool IsShockDefault
        {
            get { return _IsShockDefault; }
            set { _IsShockDefault = value; NotifyPropertyChanged(() => IsShockDefault); }
        }
        /// <summary>
        /// False without a manager; refreshed only from OnDefibChanged, not from the timer.
        /// </summary>
        public bool IsNBPMeasuring
        {
            get { return _defibManager != null && _defibManager.IsNBPMeasuring(); }
        }

        
       
        /// <summary>
        /// Returns the demand label when the manager reports demand pacing and the fixed label in
        /// every other case; returns an empty string when there is no manager.
        /// </summary>
        public string PacerModeText
        {
            get
            {
                if (_defibManager == null) return "";
                return _defibManager.IsPacerDemand() ? Properties.Resources.PacerMode_DEMAND : Properties.Resources.PacerMode_FIX;
            }
        }

        /// <summary>
        /// True in the two states DischargeWaitForSync and Discharging; the shock LED below uses it
        /// to stay lit for the whole discharge.
        /// </summary>
        public bool IsShocking
        {
            get { return _defibManager != null && (_defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.DischargeWaitForSync || _defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.Discharging); }
        }
        /// <summary>
        /// Needs attached pads and power together; it is notified on every timer tick as well as in
        /// OnDefibChanged.
        /// </summary>
        public bool IsPacingPossible
        {
            get { return _defibManager.IsPadsAttached() && IsPowerOn; }
        }

        /// <summary>
        /// True when the manual machine is Charged or the automatic machine is ReadyToShock, so one
        /// shock control serves both modes.
        /// </summary>
        public bool IsShockPossible
        {
            get
            {
                return _defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.Charged || _defibManager.AutoModeStateMachine.State == DefibManager.AutoDefibState.ReadyToShock;
            }
        }

        /// <summary>
        /// Outside the two shock-ready states the LED follows IsShocking. Inside them it blinks on
        /// the wall clock: lit in even seconds and dark in odd ones, unless a shock is under way.
        /// For example, it is lit at 12:00:14 and dark at 12:00:15. The 500 ms timer re-notifies
        /// this property, so each change of second shows within half a second.
        /// </summary>
        public bool IsShockLEDShown
        {
            get
            {
                if (_defibManager.ManualModeStateMachine.State != ManualDefibManager.ManualDefibState.Charged && 
                    _defibManager.AutoModeStateMachine.State != DefibManager.AutoDefibState.ReadyToShock)
                    return IsShocking;
                else
                    return (DateTime.Now.Second % 2 == 0) || IsShocking;  // Blink while charged or shock for analyse
            }

        }

        /// <summary>
        /// Blinks during Charging with the same even-second rule as the shock LED, stays on once
        /// Charged, and is off in any other state.
        /// </summary>
        public bool IsChargingOn
        {
            get { return (_defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.Charging && DateTime.Now.Second % 2 == 0) || _defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.Charged; }
        }

        /// <summary>
        /// Maps ChargePercent onto a 142-pixel bar and truncates the result: 50 gives 71, 33 gives
        /// 46 (46.86 cut down), and 100 gives the full 142.
        /// </summary>
        public int ChargePixelWidth
        {
            get { return (int)(_defibManager.ChargePercent * 142 / 100.0); }
        }

        /// <summary>
        /// Resets both flags so that OnDefibChanged starts from neither button being default before
        /// it sets them again.
        /// </summary>
        public void ClearAllDefaultButtons()
        {
            IsChargeDefault = false;
            IsShockDefault = false;
        }

        /// <summary>
        /// Notified in OnDefibChanged together with the mode and power flags it is built from.
        /// </summary>
        public bool MayChangeEnergy
        {
            get { return IsManualMode && IsPowerOn; }
        }
        /// <summary>
        /// Shared between the press and release commands; the delayed toggle task checks it after
        /// its wait, so releasing early stops the toggle.
        /// </summary>
        private bool _powerIsDown = false;
        /// <summary>
        /// Token source for the pending power-toggle task; it is cancelled and replaced on each
        /// press and cancelled on release, so an older task fails its cancellation check.
        /// </summary>
        private CancellationTokenSource _powerToggleTaskToken = null;
        /// <summary>
        /// Release clears the held flag and cancels any pending toggle, so a press shorter than the
        /// hold time never turns a running device off.
        /// </summary>
        public ICommand PowerButtonUpCommand
        {
            get
            {
                return new RelayCommand(o => {
                    _powerIsDown = false;
                    if (_powerToggleTaskToken != null) { _powerToggleTaskToken.Cancel(); }
                    _powerToggleTaskToken = null;
                });
            }
        }

        /// <summary>
        /// A press starts a background task that toggles power after a delay. The delay is 0 ms
        /// when the device is off, so power-on is immediate, and 1500 ms when it is on, so
        /// power-off needs the button held. After the wait, the task toggles only if its token was
        /// not cancelled and the button is still down.
        /// </summary>
        public ICommand PowerButtonDownCommand
        {
            get
            {
                return new RelayCommand(o => {
                    _powerIsDown = true;
                    if (_powerToggleTaskToken != null) { _powerToggleTaskToken.Cancel(); }

                    _powerToggleTaskToken = new System.Threading.CancellationTokenSource();
                    // The token is passed as the task's state object, not as a cancellation
                    // argument, so the task always runs; cancellation is seen only by the explicit
                    // check after the sleep.
                    System.Threading.Tasks.Task.Factory.StartNew((c) =>
                    {
                        // With no manager the delay is 1500 ms, and the check below then skips the
                        // toggle anyway.
                        System.Threading.Thread.Sleep((_defibManager != null && !_defibManager.PowerIsOn()) ? 0 : 1500);
                        if (!((CancellationToken)c).IsCancellationRequested && _powerIsDown && _defibManager != null)
                        {
                            _defibManager.TogglePower();
                        }
                    }, _powerToggleTaskToken.Token);
                });
            }
        }
        /// <summary>
        /// Puts the manager into analyze mode; ManualButtonCommand below leaves it through the same
        /// call with false.
        /// </summary>
        public ICommand AnalyzeButtonCommand
        {
            get
            {
                return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.SetAnalyze(true); }
                });
            }
        }
        public ICommand ManualButtonCommand
        {
            get
            {
                return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.SetAnalyze(false); }
                });
            }
        }
        /// <summary>
        /// Ignored while paused, which includes the time before SetupParameters has created the
        /// pause parameter.
        /// </summary>
        public ICommand ChargeButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null && !IsPaused) { _defibManager.TriggerCharge(); }
            }); }
    }
        /// <summary>
        /// Uses the same pause guard as ChargeButtonCommand; unlike the value setters, it does not
        /// check power here.
        /// </summary>
        public ICommand ShockButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null && !IsPaused) { _defibManager.TriggerShock(); }
            }); }
        }
        public ICommand SyncButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.ToggleSync(); }
            }); }
        }
        public ICommand PacerButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.TogglePacer(); }
            }); }
        }
        /// <summary>
        /// Both pacer mode commands call SetPacerDemand, and SetPacerModeMenuItems binds its two
        /// items to them.
        /// </summary>
        public ICommand PacerFixButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.SetPacerDemand(false); }
            }); }
        }
        public ICommand PacerDemandButtonCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null) { _defibManager.SetPacerDemand(true); }
            }); }
        }
        /// <summary>
        /// Raises the pacer current by 20 while powered and rejects results above 200: from 100 it
        /// goes to 120, but from 190 the sum 210 is rejected and the value stays at 190.
        /// </summary>
        public ICommand PacerCurrentIncCommand
        {
            get { return new RelayCommand(o => {
                if (_defibManager != null && _defibManager.PowerIsOn()) {
                    int newValue = _defibManager.GetPacerCurrentValue() + 20;
                    if (newValue <= 200) _defibManager.SetPacerCurrentValue(newValue);
                }
            }); }
        }
        /// <summary>
        /// Lowers the current by 20 with a floor of 20: 40 becomes 20, while 30 would become 10 and
        /// is left unchanged.
        /// </summary>
        public ICommand PacerCurrentDecCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager != null && _defibManager.PowerIsOn()) {
                        int newValue = _defibManager.GetPacerCurrentValue() - 20;
                        if (newValue >= 20) _defibManager.SetPacerCurrentValue(newValue);
                    }
            }); }
        }



        /// <summary>
        /// Enable flags for the step buttons, read live from the manager; OnDefibChanged
        /// re-notifies both of them after every manager change.
        /// </summary>
        public bool CanIncPacerCurrent
        {
            get { return (_defibManager != null) && _defibManager.PowerIsOn() && _defibManager.GetPacerCurrentValue() < 200; }
        }
        public bool CanDecPacerCurrent
        {
            get { return (_defibManager != null) && _defibManager.PowerIsOn() && _defibManager.GetPacerCurrentValue() > 20; }
        }

        public ICommand NIBPCommand
        {
            get { return new RelayCommand(o => {
                if (_defibManager != null) { _defibManager.TriggerNBP();}
            });}
        }

        /// <summary>
        /// Rebuilt on every get with new MenuItems and new command instances; the check marks come
        /// from the manager's current pacer mode, and the commands ignore the string parameters.
        /// </summary>
        public List<MenuItem> SetPacerModeMenuItems
        {
            get
            {
                return new List<MenuItem>()
                {
                    new MenuItem() {IsChecked = _defibManager.IsPacerDemand(), Header = Properties.Resources.PacerMode_DEMAND, CommandParameter = "DEMAND", Command = PacerDemandButtonCommand},
                    new MenuItem() {IsChecked=_defibManager.IsPacerFix(), Header=Properties.Resources.PacerMode_FIX, CommandParameter="FIX", Command = PacerFixButtonCommand} 
                };
            }
        }

        /// <summary>
        /// Command target for the lead menu; CommandParameter arrives as a boxed int, where -1 is
        /// the pads entry and 0 to 11 index the twelve leads.
        /// </summary>
        private void SetLead(Object oLead)
        {
            var lead = (int)oLead;
            _defibManager.SetECGLead(lead);
        }
        /// <summary>
        /// Created on the first get of SetLeadMenuItems and shared by every lead item.
        /// </summary>
        private ICommand SetLeadCommand;
        /// <summary>
        /// Holds the last value read from IsBothEcgAndPadsShown; it is read only inside the getter
        /// below.
        /// </summary>
        private bool? _bothEcgAndPadsShown;
        /// <summary>
        /// Twelve lead items, built once and reused, so later gets only change their IsChecked
        /// flags.
        /// </summary>
        List<MenuItem> _leadsForBothECG;
        /// <summary>
        /// Pads entry followed by the same twelve item objects, so each lead sits one index higher
        /// than in _leadsForBothECG.
        /// </summary>
        List<MenuItem> _leadsForSingleECG;
        /// <summary>
        /// Chooses between the two cached lists: the twelve leads alone when the manager shows both
        /// ECG and pads, otherwise pads plus leads. The timer re-notifies it on every tick, and
        /// each get only updates flags on the cached lists.
        /// </summary>
        public List<MenuItem> SetLeadMenuItems
        {
            get
            {
                if (SetLeadCommand == null) { SetLeadCommand = new RelayCommand(SetLead); }
                if (_leadsForBothECG == null)
                {
                    _leadsForBothECG = new List<MenuItem>()
                    {
                        new MenuItem() {Header="I", CommandParameter=0, Command=SetLeadCommand},
                        new MenuItem() {Header="II", CommandParameter=1, Command=SetLeadCommand},
                        new MenuItem() {Header="III", CommandParameter=2, Command=SetLeadCommand},
                        new MenuItem() {Header="aVR", CommandParameter=3, Command=SetLeadCommand},
                        new MenuItem() {Header="aVL", CommandParameter=4, Command=SetLeadCommand},
                        new MenuItem() {Header="aVF", CommandParameter=5, Command=SetLeadCommand},
                        new MenuItem() {Header="V1", CommandParameter=6, Command=SetLeadCommand},
                        new MenuItem() {Header="V2", CommandParameter=7, Command=SetLeadCommand},
                        new MenuItem() {Header="V3", CommandParameter=8, Command=SetLeadCommand},
                        new MenuItem() {Header="V4", CommandParameter=9, Command=SetLeadCommand},
                        new MenuItem() {Header="V5", CommandParameter=10, Command=SetLeadCommand},
                        new MenuItem() {Header="V6", CommandParameter=11, Command=SetLeadCommand}  
                    };
                }
                if (_leadsForSingleECG == null)
                {
                    _leadsForSingleECG = new List<MenuItem>()
                    {
                        new MenuItem() {Header=Properties.Resources.Leads_Pads, CommandParameter=-1, Command=SetLeadCommand}
                    };
                    _leadsForSingleECG.AddRange(_leadsForBothECG);
                }

                var defibLead = _defibManager.GetECGLead();
                // Checks the item whose index equals the manager's lead. The single-ECG list holds
                // the same objects shifted by one, so lead 1 (II) is item 1 in the first list and
                // item 2 in the second, and both writes reach one object. A lead of -1 matches no
                // index, so all twelve leads end up unchecked.
                for (int i = 0; i < _leadsForBothECG.Count; ++i)
                {
                    _leadsForBothECG[i].IsChecked = (i == defibLead);
                    _leadsForSingleECG[i + 1].IsChecked = (i == defibLead);
                }
                if (_defibManager == null) return new List<MenuItem>();
                _bothEcgAndPadsShown = _defibManager.IsBothEcgAndPadsShown();       // Get what is currently used
                // GetValueOrDefault turns a missing value into false, which selects the list with
                // the pads entry.
                if (_bothEcgAndPadsShown.GetValueOrDefault()) return _leadsForBothECG;
                return _leadsForSingleECG;
            }
        }

        /// <summary>
        /// Falls back to the text 0 when there is no manager.
        /// </summary>
        public string EnergyValue
        {
            get { return (_defibManager != null) ? _defibManager.GetEnergyValue().ToString() : 0.ToString();}
        }

        /// <summary>
        /// Fifteen fixed energy steps from 25 to 360 J, rebuilt on every get; only the item equal
        /// to the current energy is checked, so a value outside this list shows no check mark.
        /// </summary>
        public List<MenuItem> SetEnergyMenuItems
        {
            get
            {
                int curValueToShow = _defibManager.GetEnergyValue();
                return new List<MenuItem>()
                {
                    new MenuItem() {IsChecked = (curValueToShow == 25),  Header = "  25 J", CommandParameter = 25, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 30),  Header = "  30 J", CommandParameter = 30, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 50),  Header = "  50 J", CommandParameter = 50, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 70),  Header = "  70 J", CommandParameter = 70, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 100), Header = "100 J", CommandParameter = 100, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 120), Header = "120 J", CommandParameter = 120, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 150), Header = "150 J", CommandParameter = 150, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 170), Header = "170 J", CommandParameter = 170, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 200), Header = "200 J", CommandParameter = 200, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 225), Header = "225 J", CommandParameter = 225, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 250), Header = "250 J", CommandParameter = 250, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 275), Header = "275 J", CommandParameter = 275, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 300), Header = "300 J", CommandParameter = 300, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 325), Header = "325 J", CommandParameter = 325, Command=SetEnergyValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 360), Header = "360 J", CommandParameter = 360, Command=SetEnergyValueCommand}
                };
            }
        }

        /// <summary>
        /// Casts the item's boxed int CommandParameter back to the energy in joules; presses are
        /// ignored when there is no manager or power is off.
        /// </summary>
        public ICommand SetEnergyValueCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager == null) return;
                    if (!_defibManager.PowerIsOn()) return;     // Avoid pressing in a powered down defib
                    _defibManager.SetEnergyValue((int)o);
            }); }
        }

        /// <summary>
        /// These pacer and sync flags all read false without a manager, and OnDefibChanged
        /// refreshes each of them.
        /// </summary>
        public bool IsSynced
        {
            get { return (_defibManager != null) && _defibManager.IsSynced();  }
        }
        public bool IsPacerOn
        {
            get { return (_defibManager != null) && _defibManager.IsPacerOn(); }
        }
        public bool IsPacerFix
        {
            get { return (_defibManager != null) && _defibManager.IsPacerFix();  }
        }
        public bool IsPacerDemand
        {
            get { return (_defibManager != null) && _defibManager.IsPacerDemand();  }
        }

        public bool IsPowerHightlighted
        {
            get { return _defibManager != null && _defibManager.IsPowerHighlighted(); }
        }

        public string PacerRateValue
        {
            get { return (_defibManager != null) ? _defibManager.GetPacerRateValue().ToString() : 0.ToString(); }
        }
        public string PacerCurrentValue
        {
            get { return (_defibManager != null) ? _defibManager.GetPacerCurrentValue().ToString() : 0.ToString(); }
        }


        /// <summary>
        /// True when the pause parameter is not created yet or its mirrored value is true; the
        /// charge and shock commands do nothing while this holds.
        /// </summary>
        public bool IsPaused
        {
            get { return (_sessionPause == null) || _sessionPause.paramValue; }
        }

        /// <summary>
        /// With power off, both analyze mode and manual mode are false; with power on, exactly one
        /// of them is true.
        /// </summary>
        public bool IsAnalyzeMode
        {
            get { return _defibManager != null && _defibManager.GetIsAnalyzeMode() && IsPowerOn; }
        }
        public bool IsManualMode
        {
            get { return _defibManager != null && (!_defibManager.GetIsAnalyzeMode() && IsPowerOn); }
        }

        /// <summary>
        /// Source for ShowShockCount and ShockCountText, which OnDefibChanged notifies together
        /// with it.
        /// </summary>
        public int ShockCount
        {
            get { return _defibManager.GetShockCount(); }
        }
        /// <summary>
        /// Hides the counter until the first shock is counted.
        /// </summary>
        public bool ShowShockCount
        {
            get { return ShockCount > 0; }
        }
        public string ShockCountText
        {
            get { return ShockCount.ToString(); }
        }


        /// <summary>
        /// Nineteen pacer current steps from 20 to 200 in tens, each checked only if it equals the
        /// manager's value; the step commands above keep to the same 20 to 200 range.
        /// </summary>
        public List<MenuItem> SetPacingCurrentMenuItems
        {
            get {
                int curValueToShow = _defibManager.GetPacerCurrentValue();
                return new List<MenuItem>()
                {
                    new MenuItem() {IsChecked = (curValueToShow == 20),  Header = " 20", CommandParameter = 20, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 30),  Header = " 30", CommandParameter = 30, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 40),  Header = " 40", CommandParameter = 40, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 50),  Header = " 50", CommandParameter = 50, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 60),  Header = " 60", CommandParameter = 60, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 70),  Header = " 70", CommandParameter = 70, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 80),  Header = " 80", CommandParameter = 80, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 90),  Header = " 90", CommandParameter = 90, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 100), Header = "100", CommandParameter = 100, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 110), Header = "110", CommandParameter = 110, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 120), Header = "120", CommandParameter = 120, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 130), Header = "130", CommandParameter = 130, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 140), Header = "140", CommandParameter = 140, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 150), Header = "150", CommandParameter = 150, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 160), Header = "160", CommandParameter = 160, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 170), Header = "170", CommandParameter = 170, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 180), Header = "180", CommandParameter = 180, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 190), Header = "190", CommandParameter = 190, Command=SetPacingCurrentValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 200), Header = "200", CommandParameter = 200, Command=SetPacingCurrentValueCommand}
                };
            }
        }
        /// <summary>
        /// Uses the same guard as the energy setter: ignored when there is no manager or power is
        /// off, otherwise casts the boxed int parameter.
        /// </summary>
        public System.Windows.Input.ICommand SetPacingCurrentValueCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager == null) return;
                    if (!_defibManager.PowerIsOn()) return;     // Avoid pressing in a powered down defib
                    _defibManager.SetPacerCurrentValue((int)o);
            });}
        }


        /// <summary>
        /// Eight pacer rates from 30 to 100 in tens; the current rate is checked only if it is one
        /// of them.
        /// </summary>
        public List<MenuItem> SetPacingRateMenuItems
        {
            get
            {
                int curValueToShow = _defibManager.GetPacerRateValue();
                return new List<MenuItem>()
                {
                    new MenuItem() {IsChecked = (curValueToShow == 30),  Header = "  30", CommandParameter = 30, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 40),  Header = "  40", CommandParameter = 40, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 50),  Header = "  50", CommandParameter = 50, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 60),  Header = "  60", CommandParameter = 60, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 70),  Header = "  70", CommandParameter = 70, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 80),  Header = "  80", CommandParameter = 80, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 90),  Header = "  90", CommandParameter = 90, Command=SetPacingRateValueCommand},
                    new MenuItem() {IsChecked = (curValueToShow == 100), Header = "100", CommandParameter = 100, Command=SetPacingRateValueCommand},
                };
            }
        }
        public System.Windows.Input.ICommand SetPacingRateValueCommand
        {
            get { return new RelayCommand(o => {
                    if (_defibManager == null) return;
                    if (!_defibManager.PowerIsOn()) return;     // Avoid pressing in a powered down defib
                    _defibManager.SetPacerRateValue((int)o);
            });}
        }

        /// <summary>
        /// Base condition for the mode flags and the pacing and energy availability; false when
        /// there is no manager.
        /// </summary>
        public bool IsPowerOn
        {
            get { return _defibManager != null && _defibManager.PowerIsOn(); }
        }

        /// <summary>
        /// Raises Elapsed every 500 ms on a thread-pool thread, as System.Timers.Timer does without
        /// a synchronizing object; half a second is short enough to catch each change of second for
        /// the blinking indicators.
        /// </summary>
        private System.Timers.Timer _tickTimer;
        /// <summary>
        /// Registers both manager callbacks, starts the timer, and then applies the session setting
        /// once, so the media buttons start with the manager's current value. The pause parameter
        /// is created later, in SetupParameters.
        /// </summary>
        public ManualDefibViewModel(ManualDefibManager defibFunctions, Window owner)
        {
            _defibManager = defibFunctions;
            _DefibMainMenu = new DefibMainMenuButtonsViewModel(_defibManager, true, owner);
            _defibManager.AddDefibChangeCallback(OnDefibChanged);
            _defibManager.AddSessionChangeCallback(OnSessionChanged);

            _tickTimer = new System.Timers.Timer(500);
            _tickTimer.Elapsed += (s,e) => { OnTimerTick(); };
            _tickTimer.Start();

            OnSessionChanged();
        }

        /// <summary>
        /// Re-notifies only the properties that depend on the clock or are polled, and does nothing
        /// while the manager reports that it is disabled.
        /// </summary>
        protected void OnTimerTick()
        {
            if (_defibManager != null && _defibManager.IsEnabled()) // Avoid updates when disabled in settings
            {
                NotifyPropertyChanged(() => PowerOnTimeText);
                NotifyPropertyChanged(() => TimeText);
                NotifyPropertyChanged(() => IsShockLEDShown);
                NotifyPropertyChanged(() => IsShockPossible);
                NotifyPropertyChanged(() => IsPacingPossible);           
                NotifyPropertyChanged(() => IsChargingOn);
                NotifyPropertyChanged(() => SetLeadMenuItems);
            }
        }


        /// <summary>
        /// Mirrors the server's Pause Simulation bool into this application's parameter list and
        /// listens to it. It then refreshes everything once, because state may have changed before
        /// the listeners were attached.
        /// </summary>
        public override void SetupParameters()
        {
            var pmaker = ParameterMaker.sGet();

            _sessionPause = (ParameterDocEventBool)pmaker.createServerMirrorParameter(ParameterListName, "Pause Simulation", ParameterType.PT_BOOL);
            _sessionPause.AddValueListener(sessionPaused);
            OnDefibChanged();
            OnSessionChanged();
        }

        /// <summary>
        /// Copies the manager's media-button flag into the main menu; it is called from the
        /// constructor, from SetupParameters and from the manager's session callback.
        /// </summary>
        protected void OnSessionChanged()
        {
            if (_defibManager != null) _DefibMainMenu.IsMediaVisible = _defibManager.ShowDefibMediaFileButtons;
        }

        /// <summary>
        /// Listener on the pause parameter; IsPaused is the only property that depends on it
        /// directly.
        /// </summary>
        protected void sessionPaused(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsPaused);
        }


        /// <summary>
        /// Manager callback that notifies every property derived from manager state, then
        /// recomputes the default buttons. Charge becomes default only in the Ready state and in
        /// manual mode, while shock default comes from the manager, so both, one or neither flag
        /// may end up set.
        /// </summary>
        protected void OnDefibChanged()
        {
            NotifyPropertyChanged(() => IsPowerOn);
            NotifyPropertyChanged(() => IsPacerDemand);
            NotifyPropertyChanged(() => IsPacerFix);
            NotifyPropertyChanged(() => IsPacerOn);
            NotifyPropertyChanged(() => IsSynced);
            NotifyPropertyChanged(() => EnergyValue);
            NotifyPropertyChanged(() => PacerCurrentValue);
            NotifyPropertyChanged(() => PacerRateValue);
            NotifyPropertyChanged(() => ShockCount);
            NotifyPropertyChanged(() => ShowShockCount);
            NotifyPropertyChanged(() => ShockCountText);
            NotifyPropertyChanged(() => IsAnalyzeMode);
            NotifyPropertyChanged(() => IsManualMode);
            NotifyPropertyChanged(() => PowerOnTimeText);
            NotifyPropertyChanged(() => MayChangeEnergy);
            NotifyPropertyChanged(() => IsPaused);
            NotifyPropertyChanged(() => IsPowerHightlighted);
            NotifyPropertyChanged(() => IsNBPMeasuring);
            NotifyPropertyChanged(() => PacerModeText);
            NotifyPropertyChanged(() => IsShocking);
            NotifyPropertyChanged(() => IsShockLEDShown);
            NotifyPropertyChanged(() => ChargePixelWidth);
            NotifyPropertyChanged(() => IsPacingPossible);
            NotifyPropertyChanged(() => CanIncPacerCurrent);
            NotifyPropertyChanged(() => CanDecPacerCurrent);
            ClearAllDefaultButtons();
            if (_defibManager.ManualModeStateMachine.State == ManualDefibManager.ManualDefibState.Ready)
                IsChargeDefault = IsManualMode;                      // Charge is only default in Ready defib state

            IsShockDefault = _defibManager.IsShockDefault();

        }

        protected void OnSetPacerRate()
        {
            if (_defibManager == null) return;
            if (!_defibManager.PowerIsOn()) return;
        }

        protected void OnSetPacerCurrent()
        {
            if (_defibManager == null) return;
            if (!_defibManager.PowerIsOn()) return;
        }


        /// <summary>
        /// Static, so it is computed once for the type; SetupParameters uses it as the list name
        /// for the pause parameter.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Formats the manager's elapsed power-on time; hh is the TimeSpan hours component, so days
        /// are dropped and 25 hours shows as 01:00:00.
        /// </summary>
        public string PowerOnTimeText
        {
            get
            {
                if (_defibManager == null) return "";
                TimeSpan timeElapsed = _defibManager.GetPowerOnTime();
                return timeElapsed.ToString(@"hh\:mm\:ss");
            }
        }

        /// <summary>
        /// Current wall-clock time on the 12-hour clock that DateTime's hh gives, so 15:07 shows as
        /// 03:07; the timer re-notifies it on each tick.
        /// </summary>
        public string TimeText
        {
            get { return DateTime.Now.ToString(@"hh\:mm"); }
        }

        /// <summary>
        /// True without a manager; otherwise returns the manager's answer for the argument 1.
        /// </summary>
        public bool CheckIfPaceOk
        {
            get
            {
                return _defibManager == null || _defibManager.CheckIfPaceOk(1); 
            }
        }

       
        private ParameterDocEventBool _sessionPause;

        /// <summary>
        /// Passes the flag to the manager and starts or stops the tick timer to match, so no
        /// clock-driven notifications fire while the state machine is disabled.
        /// </summary>
        public void EnableStateMachine(bool enable)
        {
            _defibManager.EnableStateMachine(enable);

            if (_tickTimer != null)
            {
                if (enable)
                    _tickTimer.Start();
                else
                    _tickTimer.Stop();
            }
        }

        public void DisarmIfCharged()
        {
            _defibManager.DisarmIfCharged();
        }
    }
}
