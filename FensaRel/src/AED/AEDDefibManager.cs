/*
 * Keeps an automated defibrillator's on-screen state in step with its state machine, power and pad
 * signals. The constructor starts a 50 ms timer on thread-pool threads, and each tick advances the
 * state machine's repeater and raises change notifications only when something visible has moved.
 * Power changes go through SetPower, which starts or stops the state machine before the base power
 * change and then recomputes the two multi-function button texts. SetupParameters must run for the
 * defib mode parameter to exist; until then, or if it fails, the mode reads as 1 and the analyse
 * button text stays empty. Whether pads ECG was visible is recaptured at construction, at session
 * start and on each layout change.
 */
using NetClientLib;
using NetParamLibCS;
using FensaRel.Helpers;
using FensaRel.ManualDefib;
using FensaRel.Properties;
using SapsCommonResources;
using System;
using System.Windows;
using System.Windows.Threading;

namespace FensaRel.AED
{
    public class AEDDefibManager : DefibManager
    {
        /// <summary>
        /// Set when TogglePower turns power on and cleared by the first timer tick after
        /// _hidePowerTime, so the highlight lasts about one second; clearing it sends its own
        /// change notification.
        /// </summary>
        bool _IsPowerHighlighted;
        public bool IsPowerHighlighted()
        {
            return _IsPowerHighlighted;
        }

        bool _isEnabled;

        /// <summary>
        /// The timer starts before SetupParameters has run, so ticks can arrive early; each one
        /// returns at once while the state machine is stopped.
        /// </summary>
        public AEDDefibManager(IDefibFunctions defibFuncs) : base(defibFuncs)
        {
            _tickTimer = new System.Timers.Timer(50);
            _tickTimer.Elapsed += (s, e) => { OnTimerTick(); };
            _tickTimer.Start();

            _padsVisibleAtSessionStart = isPadsECGVisible();
        }

        DateTime _hidePowerTime = DateTime.Now;

        bool _padsVisibleAtSessionStart = false;

        protected ParameterDocValue<int> _defibMode = null;

        public override void SetupParameters()
        {
            try
            {
                ParameterMaker pm = ParameterMaker.sGet();
                // A failure here is swallowed and leaves _defibMode null, which
                // UpdateMultiFunctionButtons and GetDefibMode both check for.
                _defibMode = pm.createServerMirrorParameter(ParameterListName, "PM_defibMonitorMode", ParameterType.PT_public) as ParameterDocValue<int>;
                _defibMode.AddValueListener(OnDefibModeChanged);
            }
            catch { }
            base.SetupParameters();
            // Called directly once the base setup is done, so the button texts are filled in
            // without waiting for the first change of the mode value.
            OnDefibModeChanged(null, null);
        }

        void OnDefibModeChanged(object sender, EventArgs args)
        {
            UpdateMultiFunctionButtons();
            NotifyDefibChange();
        }

        protected override void OnSessionStarted(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnSessionStarted(sender, args);
            _padsVisibleAtSessionStart = isPadsECGVisible();
        }

        protected override void NotifyDefibChange()
        {
            UpdateMultiFunctionButtons();
            base.NotifyDefibChange();
        }

        public bool IsShockPossible()
        {
            return (_autoStateMachine.State == AutoDefibState.ReadyToShock || _autoStateMachine.State == AutoDefibState.ManualReadyToShock);
        }

        public bool IsShockDefault()
        {
            // While a shock is possible this alternates with the wall clock: true on even seconds,
            // false on odd ones.
            if (IsShockPossible())
                return DateTime.Now.Second % 2 == 0;
            else
                return false;
        }

        public int GetShockCount()
        {
            return ShockCount;
        }

        public void TriggerShock()
        {
            // The sync flag decides the trigger: a synced shock when it is set, a plain
            // shock-button press otherwise.
            if (_isSynced)
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.SyncedShock, null);
            else
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ShockButton, null);
        }

        public void TogglePower()
        {
            if (_pmDefibFunctions != null)
            {
                bool newState = !PowerIsOn();

                SetPower(newState);

                if (newState)
                {
                    // Power just turned on: the highlight is held for one second, measured from
                    // now.
                    _IsPowerHighlighted = true;
                    _hidePowerTime = DateTime.Now + new TimeSpan(0, 0, 1);
                }
                else
                {
                    // Power just turned off: sound and metronome are silenced here as well as in
                    // EnableStateMachine.
                    StopSound();
                    StopMetronome();
                }
            }
            NotifyDefibChange();
        }

        public override void SetPower(bool p)
        {
            // The state machine is enabled or stopped first, then the base power change runs, and
            // the button texts are recomputed last so they see both changes.
            EnableStateMachine(p);
            base.SetPower(p);
            UpdateMultiFunctionButtons();
        }

        private void OnTimerTick()
        {
            if (_autoStateMachine.IsStopped)
                return;

            // Raising of Elapsed is paused while the repeater step runs and resumed afterwards.
            _tickTimer.Enabled = false;
            _autoStateRepeater.Tick(_centiSeconds.paramValue * 10);
            _tickTimer.Enabled = true;

            // Notifies only when pads visibility has changed since the last tick, not on every
            // tick.
            if (_pmDefibFunctions.IsPadsECGVisible() != lastECGVisible)
            {
                lastECGVisible = _pmDefibFunctions.IsPadsECGVisible();
                NotifyDefibChange();
            }

            if (DateTime.Now > _hidePowerTime)
            {
                if (_IsPowerHighlighted)
                {
                    _IsPowerHighlighted = false;
                    NotifyDefibChange();
                }
            }

            //update countdown
            if (_autoStateMachine.State == AutoDefibState.ReadyToShock)
            {
                if (_lastSecond != DateTime.Now.Second)
                {
                    _lastSecond = DateTime.Now.Second;
                    NotifyDefibChange();
                }
            }
        }

        bool lastECGVisible;
        int _lastSecond;
        System.Timers.Timer _tickTimer;

        public bool isPadsECGVisible()
        {			
            if (_pmDefibFunctions == null)
                return false;

            return _pmDefibFunctions.IsPadsECGVisible();
        }

        public bool isPadsECGVisibleAtSessionStart()
        {
            return _padsVisibleAtSessionStart;
        }

        public override bool IsEnabled()
        {
            // Both the enable flag and power must be on; power alone is not enough.
            return _isEnabled && PowerIsOn();
        }

        public void EnableStateMachine(bool enable)
        {
            _isEnabled = enable;
            // A stopped machine is restarted in the Off state; a running one is left in its
            // current state.
            if (enable && _autoStateMachine.IsStopped)
            {
                _autoStateMachine.Start(AutoDefibState.Off);
            }
            else if (!enable && !_autoStateMachine.IsStopped)
            {
                _autoStateMachine.Stop();
            }

            if (!enable)
            {
                _autoStateMachine.Stop();
                StopSound();
                StopMetronome();
            }
            else
            {
                // Enabling also switches sync mode off, so every enable starts unsynced.
                if (_pmDefibFunctions != null)
                {
                    _pmDefibFunctions.SetSyncMode(false);
                }
            }
        }

        public void ECGLayoutChanged(int x, int y, int w, int h)
        {
            _pmDefibFunctions.SetAEDCurveWindow(y, x, h, w);
            _padsVisibleAtSessionStart = isPadsECGVisible();
        }

        public void TriggerAnalyzeOverride()
        {
            if (!_autoStateMachine.IsStopped)
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ForceAnalyse, null, true);
        }

        public void TriggerManualOverride()
        {
            if (!_autoStateMachine.IsStopped)
            {
                var state = _autoStateMachine.State;
                if (state == AutoDefibState.Manual || state == AutoDefibState.ManualReadyToShock)
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ForceManual, null);
                }
                else
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ForceManual, null, true);
                }
            }
        }

        public int GetDefibMode()
        {
            // 1 is returned while the mode parameter does not exist.
            if (_defibMode == null)
                return 1;
            else
                return _defibMode.paramValue;
        }

        private void UpdateMultiFunctionButtons()
        {
            MultiFunctionButton1Text = "";
            MultiFunctionButton2Text = "";
            // The analyse text appears in every mode but noAnalysis; with no mode parameter the
            // first button stays empty.
            if (_defibMode != null && _defibMode.paramValue != (int)DefibMode.noAnalysis)
                MultiFunctionButton1Text = Resources.DefibMonitor_AnalyseButton;

            // The second button gets text only in Advanced mode with power on and the machine
            // enabled; it shows charge in Manual, nothing while charging, disarm when ready to
            // shock, and manual in every other state.
            if (PowerIsOn() && IsEnabled() && _defibMode != null && _defibMode.paramValue == (int)DefibMode.Advanced)
            {
                switch (_autoStateMachine.State)
                {
                    case AutoDefibState.Manual:
                        MultiFunctionButton2Text = Resources.DefibMonitor_AdvancedButton_Charge;
                        break;

                    case AutoDefibState.ManualCharge:
                        MultiFunctionButton2Text = "";
                        break;

                    case AutoDefibState.ManualReadyToShock:
                        MultiFunctionButton2Text = Resources.DefibMonitor_AdvancedButton_Disarm;
                        break;

                    default:
                        MultiFunctionButton2Text = Resources.DefibMonitor_AdvancedButton_Manual;
                        break;
                }
            }
            else
            {
                MultiFunctionButton2Text = "";
            }

        }
    }
}
