/*
 * Runs the manual-mode defibrillator and pacer alongside the inherited automatic state machine,
 * and switches between them for analyze mode. Button methods such as TriggerCharge, TriggerShock,
 * ToggleSync and TogglePacer, plus pad-attachment events, fire triggers into the manual state
 * machine. State-entry handlers schedule timed transitions on _manualStateRepeater, which moves
 * forward only when OnTimerTick feeds it session time in milliseconds (_centiSeconds * 10). While
 * pacing, OnTimerTick writes spike current and time into server-mirrored parameters. The
 * spike-time listener, pacingTimeChanged, then publishes the inserter string and the pacing and
 * capture flags. SetupParameters creates those parameters and ends by applying the current power
 * mode.
 */
using System;
using System.Collections.Generic;
using NetClientLib;
using NetParamLibCS;
using System.Timers;

namespace FensaRel.ManualDefib
{
    public class ManualDefibManager : DefibManager
    {
        /// <summary>
        /// Set only by EnableStateMachine. IsEnabled also requires power, and while this is false
        /// PM_PowerModeChanged only sends a change notification.
        /// </summary>
        private bool _isEnabled = false;
        /// <summary>
        /// Returns true on even wall-clock seconds and false on odd ones, but only while the auto
        /// machine is ReadyToShock or the manual machine is Charged, so callers see a value that
        /// flips once per second. OnTimerTick sends a change notification on each new second in
        /// those states so observers re-read it.
        /// </summary>
        public bool IsShockDefault()
        {
            if ((!_autoStateMachine.IsStopped && _autoStateMachine.State == AutoDefibState.ReadyToShock) ||
                (!_manualStateMachine.IsStopped && _manualStateMachine.State == ManualDefibState.Charged))
            {
                return System.DateTime.Now.Second % 2 == 0;
            }
            return false;
        }
        /// <summary>
        /// Written to the PacingSpikeCurrent_mA parameter on every emitted spike. Defaults are
        /// restored by ResetValues and OnSessionStarted.
        /// </summary>
        private int _pacerCurrent = 20;
        /// <summary>
        /// Spikes per minute. OnTimerTick turns it into an interval of 6000 / rate centiseconds,
        /// and values of zero or below disable spike emission.
        /// </summary>
        private int _pacerRate = 70;
        private bool _analyzeMode = false;
        private bool _isPacing = false;
        /// <summary>
        /// Demand mode suppresses a spike unless the heart rate is below _pacerRate; false means
        /// fixed-rate pacing (see IsPacerFix).
        /// </summary>
        private bool _pacerDemand = false;
        /// <summary>
        /// Together with _lastTime, lets OnTimerTick interpolate session centiseconds from the wall
        /// clock between coarse updates of _centiSeconds.
        /// </summary>
        private DateTime _lastTimeChange = DateTime.Now;
        /// <summary>
        /// Interpolated centisecond time of the last pacing interval boundary. It is set to -1 at
        /// session start so the first interval is measured from just before zero.
        /// </summary>
        private int _lastPaceSpike = 0;
        private int _lastTime = 0;

        /// <summary>
        /// Centisecond time of the last spike reported back through pacingTimeChanged. OnTimerTick
        /// clears the pacing flags once 250 centiseconds pass without a newer one.
        /// </summary>
        private int _lastPacingSpike = 0;
        /// <summary>
        /// Set on power-on by TogglePower and cleared by OnTimerTick once _hidePowerTime (one
        /// second later) has passed.
        /// </summary>
        private bool _IsPowerHighlighted = false;

        public bool IsPowerHighlighted()
        {
            return _IsPowerHighlighted;
        }

        /// <summary>
        /// Manual-mode states; the trigger-to-target table for each state is registered in the
        /// constructor.
        /// </summary>
        public enum ManualDefibState
        {
            Start,
            WaitForPads,
            Ready,
            Charging,
            Charged,
            Discharging,
            DischargeWaitForSync,
        }
        public enum ManualDefibTriggers : int
        {
            ChargeButton,
            TimeDelay,
            ShockButton,
            SyncShock,
            PadsApplied,
            PadsRemoved,
            QrsSync,
            Disarm,
        }


        private StateMachine<ManualDefibState, ManualDefibTriggers> _manualStateMachine = new StateMachine<ManualDefibState, ManualDefibTriggers>();
        public StateMachine<ManualDefibState, ManualDefibTriggers> ManualModeStateMachine
        {
            get { return _manualStateMachine; }
        }
        /// <summary>
        /// Holds the timed callbacks scheduled in the manual state-entry handlers. OnTimerTick
        /// advances it only while the manual machine runs.
        /// </summary>
        protected StateRepeater _manualStateRepeater = new StateRepeater();

        /// <summary>
        /// Spike outputs: OnTimerTick writes current then time, and the time parameter's listener
        /// forwards each spike to pacingTimeChanged.
        /// </summary>
        NetParamLibCS.ParameterDocValue<int> _pacingSpikeCurrent;
        NetParamLibCS.ParameterDocValue<int> _pacingSpikeTime;
        NetParamLibCS.ParameterDocValue<string> _pacingSpikeInserter;

        /// <summary>
        /// Patient-response inputs used to decide capture. They stay null when their creation
        /// throws in SetupParameters, and pacingTimeChanged checks for that.
        /// </summary>
        NetParamLibCS.ParameterDocValue<bool> _pacingEnabled;
        NetParamLibCS.ParameterDocValue<int> _pacingThreshold;
        NetParamLibCS.ParameterDocValue<int> _pacingRateDoc;

        /// <summary>
        /// Pacing indicator flags set by pacingTimeChanged and cleared by OnTimerTick or
        /// EvaluatePacingSettings; both are null-checked before use.
        /// </summary>
        NetParamLibCS.ParameterDocEventBool _pacingCapture;
        NetParamLibCS.ParameterDocEventBool _pacing;
        NetParamLibCS.ParameterDocValue<int> _ecgLead;

        public ManualDefibManager(IDefibFunctions defibFuncs) :
            base(defibFuncs)
        {
            this.ResetValues();

            // Normal cycle: Start -TimeDelay-> WaitForPads -PadsApplied-> Ready -ChargeButton->
            // Charging -TimeDelay(7000 ms)-> Charged -ShockButton-> Discharging -TimeDelay(300
            // ms)-> Ready. PadsRemoved from any armed state leads back to WaitForPads.
            _manualStateMachine.Register(ManualDefibState.Start).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.TimeDelay,ManualDefibState.WaitForPads },
            };
            _manualStateMachine.Register(ManualDefibState.WaitForPads).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.PadsApplied,ManualDefibState.Ready },
            };
            _manualStateMachine.Register(ManualDefibState.Ready).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.PadsRemoved,ManualDefibState.WaitForPads },
                { ManualDefibTriggers.ChargeButton,ManualDefibState.Charging },
            };
            _manualStateMachine.Register(ManualDefibState.Charging).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.PadsRemoved,ManualDefibState.WaitForPads },
                { ManualDefibTriggers.TimeDelay,ManualDefibState.Charged },
                { ManualDefibTriggers.Disarm,ManualDefibState.WaitForPads },
            };
            _manualStateMachine.Register(ManualDefibState.Charged).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.PadsRemoved,ManualDefibState.WaitForPads },
                { ManualDefibTriggers.ShockButton,ManualDefibState.Discharging },
                { ManualDefibTriggers.SyncShock,ManualDefibState.DischargeWaitForSync },
                { ManualDefibTriggers.TimeDelay,ManualDefibState.Ready },
                { ManualDefibTriggers.Disarm,ManualDefibState.WaitForPads },
            };
            _manualStateMachine.Register(ManualDefibState.DischargeWaitForSync).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.PadsRemoved,ManualDefibState.WaitForPads },
                { ManualDefibTriggers.TimeDelay,ManualDefibState.Ready },
                { ManualDefibTriggers.QrsSync,ManualDefibState.Discharging },
            };
            _manualStateMachine.Register(ManualDefibState.Discharging).AllowedChanges = new Dictionary<ManualDefibTriggers, ManualDefibState>
            {
                { ManualDefibTriggers.TimeDelay,ManualDefibState.Ready },
            };
            // Syncing the repeater to the current session time makes later delays count from the
            // moment the machine starts. With power on it leaves Start at once for WaitForPads.
            _manualStateMachine.Started += () =>
            {
                _manualStateRepeater.Sync(_centiSeconds.paramValue * 10);
                if (PowerIsOn())
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.TimeDelay);
                }
            };
            _manualStateMachine.Stopped += () =>
            {
                this.StopSound();
                this.StopMetronome();
            };
            // Stops the sound of the state being left, such as the charge tone, before any entry
            // handler plays a new one.
            _manualStateMachine.BeforeStateChange += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                this.StopSound();
            };
            _manualStateMachine.AfterStateChange += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                NotifyDefibChange();
            };
            // Ready can be entered after a discharge or a charge timeout while the pads are off.
            // This sends the machine straight back to WaitForPads.
            _manualStateMachine.Get(ManualDefibState.Ready).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                StopChargeSound();
                NotifyDefibChange();
                if (!IsPadsAttached())
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.PadsRemoved);
                }
            };
            // Pads already attached on entry move the machine directly to Ready, because no
            // PadsApplied event will arrive for pads that are already on.
            _manualStateMachine.Get(ManualDefibState.WaitForPads).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                this.StopChargeSound();

                if (IsPadsAttached())
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.PadsApplied);
                }
                else
                {
                    _manualStateRepeater.Start(15000, (Object o) =>
                    {
                    });
                }
            };
            // The return to Ready is scheduled 300 ms out before the shock is delivered with the
            // current _energy and sync flag.
            _manualStateMachine.Get(ManualDefibState.Discharging).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                StopChargeSound();
                _manualStateRepeater.Start(300, (o) =>
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.TimeDelay);
                });
                Discharge(_energy, _isSynced);
                PlaySound(SoundsEnum.FP13a_ShockDelivered);
            };

            // The 7000 passed to SetCharging matches the 7000 ms delay of the TimeDelay that moves
            // to Charged.
            _manualStateMachine.Get(ManualDefibState.Charging).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                SetCharging(7000);
                StopChargeSound();
                PlaySound(SoundsEnum.ChargeTone);
                _manualStateRepeater.Start(7000, (Object o) =>
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.TimeDelay);
                });
            };
            // Leaving Charging through Disarm or PadsRemoved drops the charge. Completing to
            // Charged keeps it until the Charged leave handler runs.
            _manualStateMachine.Get(ManualDefibState.Charging).OnLeaveState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                if (to != ManualDefibState.Charged)
                {
                    ClearCharging();
                }
            };
            // The timeout is held in centiseconds: entering at 12000 cs gives 15000, so a callback
            // after 30 s of session time sends TimeDelay back to Ready. An earlier callback only
            // runs Analyze again.
            _manualStateMachine.Get(ManualDefibState.Charged).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                PlaySound(SoundsEnum.ChargedTone);
                AnalyzedSuggestionEnum suggestion = Analyze();
                int timeout = _centiSeconds.paramValue + 3 * 1000;
                _manualStateRepeater.Start(10000, (Object o) =>
                {
                    if (_centiSeconds.paramValue > timeout)
                    {
                        _manualStateMachine.TriggerStateChange(ManualDefibTriggers.TimeDelay);
                    }
                    else
                    {
                        suggestion = Analyze();
                    }
                });
            };
            // Every way out of Charged clears the charge, including a shock, a timeout, a disarm
            // or pad removal.
            this._manualStateMachine.Get(ManualDefibState.Charged).OnLeaveState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                this.ClearCharging();
            };
            // If no QrsSync arrives within 30000 ms, TimeDelay returns the machine to Ready
            // without a shock.
            _manualStateMachine.Get(ManualDefibState.DischargeWaitForSync).OnEnterState += (ManualDefibState from, ManualDefibState to, ManualDefibTriggers trigger, Object data) =>
            {
                _manualStateRepeater.Start(30000, (Object o) =>
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.TimeDelay);
                });
            };

            // A System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap.
            // OnTimerTick guards against that with _insideTimerTick.
            _tickTimer = new Timer(25);
            _tickTimer.Elapsed += (object source, ElapsedEventArgs e) =>
            {
                this.OnTimerTick();
            };
            _tickTimer.Start();
        }

        /// <summary>
        /// In the manual table QrsSync is registered only from DischargeWaitForSync, where it
        /// releases the held synchronized shock.
        /// </summary>
        public override void QrsEcgSync()
        {
            base.QrsEcgSync();
            _manualStateMachine.TriggerStateChange(ManualDefibTriggers.QrsSync);
        }


        /// <summary>
        /// Calls base setup first, then aligns the repeater with session time before creating the
        /// mirrored parameters. Each pacing group sits in its own try block; a failed group leaves
        /// its fields null or at any values assigned before the throw. The final
        /// PM_PowerModeChanged call applies the current power state.
        /// </summary>
        public override void SetupParameters()
        {
            base.SetupParameters();
            _manualStateRepeater.Sync(_centiSeconds.paramValue * 10);
            NetClientLib.ParameterMaker pm = NetClientLib.ParameterMaker.sGet();
            _alarmsOnParam = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "alarmsOn", NetParamLibCS.ParameterType.ZalrevelIntPT));
            _alarmsSilencedParam = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "alarmsSilenced", NetParamLibCS.ParameterType.ZalrevelIntPT));
            _trigger12LeadParam = (ParameterDocEventBool)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "artificialShow12LeadECG", NetParamLibCS.ParameterType.ZalrevelIntPT));

            try
            {
                _pacingSpikeCurrent = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Zalrevel.Control.Ecg.PacingSpikeCurrent_mA", NetParamLibCS.ParameterType.ZalrevelIntPT));
                _pacingSpikeTime = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Zalrevel.Control.Ecg.PacingSpikeTime_ms", NetParamLibCS.ParameterType.ZalrevelIntPT));
                // Every write to the spike time, including OnTimerTick's own, runs
                // pacingTimeChanged.
                _pacingSpikeTime.AddValueListener(pacingTimeChanged);
            }
            catch
            {
                // Both fields are nulled together; OnTimerTick checks only _pacingSpikeCurrent
                // before writing both.
                _pacingSpikeCurrent = null;
                _pacingSpikeTime = null;
            }
            try
            {
                _pacingEnabled = (ParameterDocValue<bool>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Zalrevel.Response.Pacing.Enabled", NetParamLibCS.ParameterType.ZalrevelIntPT));
                _pacingThreshold = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Zalrevel.Response.Pacing.Threshold_mA", NetParamLibCS.ParameterType.ZalrevelIntPT));
            }
            catch
            {
            }
            try
            {
                _pacingSpikeInserter = (ParameterDocValue<string>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "SAPS_spikeInserter", NetParamLibCS.ParameterType.ZalrevelIntPT));
                _pacingCapture = (ParameterDocEventBool)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "MM PacingCapture", NetParamLibCS.ParameterType.ZalrevelIntPT));
                _pacing = (ParameterDocEventBool)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "MM Pacing", NetParamLibCS.ParameterType.ZalrevelIntPT));
                _pacingRateDoc = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Zalrevel.Response.Ecg.PacingRate_bpm", NetParamLibCS.ParameterType.ZalrevelIntPT));
            }
            catch
            {
            }
            _ecgLead = (ParameterDocValue<int>)(pm.createServerMirrorParameter(DefibManager.ParameterListName, "Selected ECG display lead/MonManager", NetParamLibCS.ParameterType.ZalrevelIntPT));
            PM_PowerModeChanged(null, null);
        }
        /// <summary>
        /// Re-evaluates the pacing mode before the base class handles the ECG change.
        /// </summary>
        protected override void ecgAttachedChanged(Object sender, EventArgs args)
        {
            EvaluatePacingSettings();
            base.ecgAttachedChanged(sender, args);
        }
        /// <summary>
        /// Ignored until both attachment parameters exist. Either pads or the 3-lead cable counts
        /// as applied, and both state machines receive the same trigger.
        /// </summary>
        public override void padsAttachedChanged(Object sender, EventArgs args)
        {
            if (this._padsAttached == null || this._3leadAttached == null)
            {
                return;
            }
            if (_padsAttached.paramValue || _3leadAttached.paramValue)
            {
                _manualStateMachine.TriggerStateChange(ManualDefibTriggers.PadsApplied);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
            }
            else
            {
                _manualStateMachine.TriggerStateChange(ManualDefibTriggers.PadsRemoved);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
            }
            EvaluatePacingSettings();
            NotifyDefibChange();
        }
        /// <summary>
        /// Pads without monitor pads force fixed-rate pacing. With no pads attached, an active
        /// pacing flag turns pacing off and clears the flag.
        /// </summary>
        void EvaluatePacingSettings()
        {
            if (IsPadsAttached())
            {
                if (!IsMonitorPadsAttached())
                {
                    _pacerDemand = false;
                }
            }
            else
            {
                if (_pacing != null && _pacing.paramValue)
                {
                    _isPacing = false;
                    _pacing.paramValue = false;
                }
            }
        }

        private int _lastSecond = 0;
        private Timer _tickTimer;
        private bool _wasInPause = false;
        private bool _insideTimerTick = false;
        /// <summary>
        /// Advances both repeaters and the base Tick with session milliseconds, then emits pacing
        /// spikes, expires the pacing flags, ends the power highlight and sends once-per-second
        /// notifications for the blinking shock indicator. Does nothing while both machines are
        /// stopped.
        /// </summary>
        private void OnTimerTick()
        {
            if (_manualStateMachine.IsStopped && _autoStateMachine.IsStopped)
            {
                return;
            }

            // The flag is tested and set under the lock, so a second thread-pool tick returns at
            // once instead of running in parallel.
            lock (_tickTimer)
            {
                if (_insideTimerTick)
                {
                    return;
                }
                else
                {
                    _insideTimerTick = true;
                }
            }
            // The timer stays disabled while the repeaters and charge tick run, so callbacks that
            // change state are not interleaved with new Elapsed events.
            _tickTimer.Enabled = false;

            if (!_manualStateMachine.IsStopped)
            {
                _manualStateRepeater.Tick(_centiSeconds.paramValue * 10);
            }
            if (!_autoStateMachine.IsStopped)
            {
                _autoStateRepeater.Tick(_centiSeconds.paramValue * 10);
            }

            // Notifies only when the charge percent actually moved during Tick.
            int lastVal = this.ChargePercent;

            Tick(_centiSeconds.paramValue * 10);
            if (ChargePercent != lastVal)
            {
                NotifyDefibChange();
            }
            _tickTimer.Enabled = true;

            bool returnEarly = false;
            // A rate of zero or below would also divide by zero in fixedPacerTime. Every early
            // return must release the reentrancy flag.
            if (_pacerRate <= 0)
            {
                returnEarly = true;
            }
            if (!PowerIsOn())
            {
                returnEarly = true;
            }
            if (_pacingSpikeCurrent == null)
            {
                returnEarly = true;
            }
            if (returnEarly)
            {
                lock (_tickTimer)
                {
                    _insideTimerTick = false;
                }
                return;
            }

            if (!SessionIsPaused())
            {
                if (!ManualModeStateMachine.IsStopped && _isPacing && IsPadsAttached())
                {
                    int tryTime = _centiSeconds.paramValue;
                    // After a pause the base is reset so wall time spent paused is not added.
                    // Example: _lastTime 1000 and 120 ms since the change gives tryTime 1012.
                    if ((_lastTime != tryTime) || _wasInPause)
                    {
                        _lastTime = tryTime;
                        _lastTimeChange = DateTime.Now;
                    }
                    _wasInPause = false;
                    tryTime = _lastTime + ((int)((DateTime.Now - _lastTimeChange).TotalMilliseconds / 10));
                    // Interval in centiseconds: a rate of 70 gives 6000 / 70 = 85.
                    int fixedPacerTime = (int)(60 * 100 / _pacerRate);
                    if ((tryTime - _lastPaceSpike) >= fixedPacerTime)
                    {
                        // In demand mode a spike is written only when the heart rate is below the
                        // pacer rate and CheckIfPaceOk accepts the time in milliseconds. The spike
                        // time is also written in milliseconds.
                        if (!_pacerDemand || (_heartRateParam.paramValue < _pacerRate && CheckIfPaceOk(10 * tryTime)))
                        {
                            _pacingSpikeCurrent.paramValue = _pacerCurrent;
                            _pacingSpikeTime.paramValue = 10 * tryTime;
                        }
                        // Updated even when demand mode suppressed the spike, so the next check
                        // waits a full interval.
                        _lastPaceSpike = tryTime;
                    }
                }
                // _lastPacingSpike is in centiseconds, so 25 * 10 is 250 cs, or 2.5 s, without a
                // new spike.
                if (_pacing != null && _pacing.paramValue && ((int)(_centiSeconds.paramValue) - _lastPacingSpike) > 25 * 10)
                {
                    _pacing.paramValue = false;
                    _pacingCapture.paramValue = false;
                }
                if (DateTime.Now > _hidePowerTime)
                {
                    if (_IsPowerHighlighted)
                    {
                        _IsPowerHighlighted = false;
                        NotifyDefibChange();
                    }
                }
                // The two blocks share _lastSecond, so at most one notification per second change
                // comes from them.
                if (!_autoStateMachine.IsStopped && _autoStateMachine.State == AutoDefibState.ReadyToShock)
                {
                    if (_lastSecond != DateTime.Now.Second)
                    {
                        _lastSecond = DateTime.Now.Second;
                        NotifyDefibChange();
                    }
                }
                if (!_manualStateMachine.IsStopped && _manualStateMachine.State == ManualDefibState.Charged)
                {
                    if (_lastSecond != DateTime.Now.Second)
                    {
                        _lastSecond = DateTime.Now.Second;
                        NotifyDefibChange();
                    }
                }
            }
            else
            {
                _wasInPause = true;
            }

            lock (_tickTimer)
            {
                _insideTimerTick = false;
            }
        }


        /// <summary>
        /// Also called on power-off, so the pacer settings return to their defaults.
        /// </summary>
        public void ResetValues()
        {
            _pacerCurrent = 20;
            _pacerRate = 70;
            _pacerDemand = false;
        }
        DateTime _hidePowerTime = DateTime.Now;
        /// <summary>
        /// Without _pmDefibFunctions only a notification is sent. Powering on leaves analyze mode
        /// and highlights the power control for one second; powering off stops the metronome and
        /// any pending manual timed callback.
        /// </summary>
        public void TogglePower()
        {
            if (this._pmDefibFunctions != null)
            {
                bool p = !PowerIsOn();
                SetPower(p);

                if (p)
                {
                    this.SetAnalyze(false);

                    _IsPowerHighlighted = true;
                    _hidePowerTime = DateTime.Now + new TimeSpan(0, 0, 1);
                }
                else
                {
                    StopMetronome();
                    if (_manualStateRepeater != null)
                    {
                        _manualStateRepeater.Stop();
                    }
                }
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// Resets the pacer to demand mode at 20 and 70. SetPacerDemand has no effect while power
        /// is off. The manual machine restarts from Start only if it is already running; a stopped
        /// machine stays stopped.
        /// </summary>
        protected override void OnSessionStarted(Object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            _autoStateMachine.Stop();
            base.OnSessionStarted(sender, args);
            _isPacing = false;
            _analyzeMode = false;
            SetPacerDemand(true);
            _lastPaceSpike = -1;

            _pacerCurrent = 20;
            _pacerRate = 70;

            if (IsEnabled())
            {
                if (!_manualStateMachine.IsStopped)
                {
                    _manualStateMachine.Start(ManualDefibState.Start);
                }
            }
        }


        public override bool IsEnabled()
        {
            return _isEnabled && PowerIsOn();

        }
        /// <summary>
        /// Stops the auto machine and pacing on every change. Power-on reloads the config, restarts
        /// the tick timer and starts the manual machine; power-off stops it and resets the pacer
        /// values.
        /// </summary>
        public override void PM_PowerModeChanged(Object sender, EventArgs args)
        {
            if (!_isEnabled)
            {
                NotifyDefibChange();
                return;
            }
            _autoStateMachine.Stop();
            _isPacing = false;

            if (PowerIsOn())
            {
                ReadConfig();
                _powerOnTime = DateTime.Now;
                _powerOnTimeStore = 0;
                _tickTimer.Start();
                _manualStateMachine.Start(ManualDefibState.Start);
            }
            else
            {
                _manualStateMachine.Stop();
                this.StopMetronome();
                ResetValues();
            }
            NotifyDefibChange();
        }
        /// <summary>
        /// Accepts any time when no device functions are attached. Callers pass the time in
        /// milliseconds.
        /// </summary>
        public bool CheckIfPaceOk(int time)
        {
            if (_pmDefibFunctions == null)
            {
                return true;
            }
            return _pmDefibFunctions.CheckIfPaceOk(time);
        }

        public int GetShockCount()
        {
            return ShockCount;
        }
        /// <summary>
        /// Clears any charge before the power check, so it happens even with power off. Turning
        /// analyze mode on runs the auto machine from Off through PowerOn and turns sync and pacing
        /// off.
        /// </summary>
        public void SetAnalyze(bool analyzeMode)
        {
            this.ClearCharging();

            _analyzeMode = analyzeMode;
            NotifyDefibChange();
            if (metronomeIsPlaying)
            {
                StopMetronome();
            }

            if (!PowerIsOn())
            {
                return;
            }
            _tickTimer.Start();
            if (!_analyzeMode)
            {
                _autoStateMachine.Stop();
                _manualStateMachine.Start(ManualDefibState.Start);
            }
            else
            {
                _manualStateMachine.Stop();
                _autoStateMachine.Start(AutoDefibState.Off);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PowerOn);
                if (IsSynced())
                {
                    ToggleSync();
                }
                if (_isPacing)
                {
                    TogglePacer();
                }
            }
        }

        /// <summary>
        /// Lets the charge button act as a toggle. Disarm leads to WaitForPads, whose entry handler
        /// moves on to Ready when the pads are on.
        /// </summary>
        public bool DisarmIfCharged()
        {
            if (this._manualStateMachine.State == ManualDefibState.Charged ||
                    this._manualStateMachine.State == ManualDefibState.Charging)
            {
                this._manualStateMachine.TriggerStateChange(ManualDefibTriggers.Disarm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without pads only the apply-pads prompt plays. A successful charge request also stops
        /// pacing.
        /// </summary>
        public void TriggerCharge()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (!IsPadsAttached())
            {
                PlaySound(SoundsEnum.FP1_ApplyPads_NoFollowup);
            }
            else
            {
                if (!DisarmIfCharged())
                {
                    _manualStateMachine.TriggerStateChange(ManualDefibTriggers.ChargeButton);
                    if (_isPacing)
                    {
                        TogglePacer();
                    }
                }
            }
        }
        /// <summary>
        /// Both machines get the trigger. In the manual table ShockButton and SyncShock are
        /// registered only from Charged.
        /// </summary>
        public void TriggerShock()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_isSynced)
            {
                _manualStateMachine.TriggerStateChange(ManualDefibTriggers.SyncShock);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.SyncedShock);
            }
            else
            {
                _manualStateMachine.TriggerStateChange(ManualDefibTriggers.ShockButton);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ShockButton);
            }
        }
        /// <summary>
        /// Turning sync on stops pacing first. Energy is preset to 50 when synced and 150 when not,
        /// so any value set earlier is replaced.
        /// </summary>
        public void ToggleSync()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_isPacing && !_isSynced)
            {
                TogglePacer();
            }
            _isSynced = !_isSynced;
            _pmDefibFunctions.SetSyncMode(_isSynced);
            if (_isSynced)
            {
                SetEnergyValue(50);
            }
            else
            {
                SetEnergyValue(150);
            }

            NotifyDefibChange();
        }
        public bool IsSynced()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            return _isSynced;
        }

        /// <summary>
        /// Turning pacing off needs only power. Turning it on needs a running manual machine, turns
        /// sync off, and is refused while either machine is charging or ready to shock. It also
        /// stops the metronome and leaves analyze mode.
        /// </summary>
        public void TogglePacer()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (ManualModeStateMachine.IsStopped && !_isPacing)
            {
                return;
            }
            if (!_isPacing && _isSynced)
            {
                ToggleSync();
            }
            if (!_isPacing)
            {
                if (ManualModeStateMachine.State == ManualDefibState.Charged || ManualModeStateMachine.State == ManualDefibState.Charging ||
                    AutoModeStateMachine.State == AutoDefibState.ReadyToShock || AutoModeStateMachine.State == AutoDefibState.Charging)
                {
                    return;
                }
                if (metronomeIsPlaying)
                {
                    StopMetronome();
                }
                if (_analyzeMode)
                {
                    SetAnalyze(false);
                }
            }
            _isPacing = !_isPacing;
            EvaluatePacingSettings();
            NotifyDefibChange();
        }
        public bool IsPacerOn()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            return _isPacing;
        }

        /// <summary>
        /// Complement of IsPacerDemand while powered; both return false with power off.
        /// </summary>
        public bool IsPacerFix()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            return !_pacerDemand;
        }
        public bool IsPacerDemand()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            return _pacerDemand;
        }
        public bool IsBothEcgAndPadsShown()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            if (_pmDefibFunctions == null)
            {
                return false;
            }
            return _pmDefibFunctions.IsECGVisible() && _pmDefibFunctions.IsPadsECGVisible();
        }

        /// <summary>
        /// Setters below ignore input while power is off, so values chosen before power-on are not
        /// kept.
        /// </summary>
        public void SetPacerDemand(bool demand)
        {
            if (!PowerIsOn())
            {
                return;
            }
            _pacerDemand = demand;
            EvaluatePacingSettings();
            NotifyDefibChange();
        }

        public int GetEnergyValue()
        {
            if (!PowerIsOn())
            {
                return 0;
            }
            return _energy;
        }
        public void SetEnergyValue(int value)
        {
            if (!PowerIsOn())
            {
                return;
            }
            this._energy = value;
            NotifyDefibChange();
        }

        public bool GetIsAnalyzeMode()
        {
            if (!PowerIsOn())
            {
                return false;
            }
            return _analyzeMode;
        }
        public int GetPacerCurrentValue()
        {
            if (!PowerIsOn())
            {
                return 0;
            }

            return _pacerCurrent;
        }
        public void SetPacerCurrentValue(int value)
        {
            if (!PowerIsOn())
            {
                return;
            }
            this._pacerCurrent = value;
            NotifyDefibChange();
        }
        public int GetPacerRateValue()
        {
            if (!PowerIsOn())
            {
                return 0;
            }

            return _pacerRate;
        }
        public void SetPacerRateValue(int value)
        {
            if (!PowerIsOn())
            {
                return;
            }
            this._pacerRate = value;
            NotifyDefibChange();
        }
        /// <summary>
        /// Runs on each spike-time write and skips negative currents. Capture requires pacing
        /// response enabled, current at or above the threshold and CheckIfPaceOk. While
        /// fast-forward is above zero nothing is published.
        /// </summary>
        private void pacingTimeChanged(Object sender, EventArgs a)
        {
            if (_pacingSpikeCurrent.paramValue >= 0)
            {
                int time = _pacingSpikeTime.paramValue;
                bool cap = (_pacingEnabled != null && _pacingThreshold != null && _pacingEnabled.paramValue && _pacingSpikeCurrent.paramValue >= _pacingThreshold.paramValue && CheckIfPaceOk(time));
                if (_fastforward != null && _fastforward.paramValue > 0)
                {
                    return;
                }
                // The published pacing rate has a floor of 30 bpm.
                int pacingRate = _pacerRate;
                if (pacingRate < 30)
                {
                    pacingRate = 30;
                }
                if (_pacingRateDoc != null)
                {
                    _pacingRateDoc.paramValue = pacingRate;
                }
                // Example: heart rate 80 and rate 70 gives 75, because 70 < 75; heart rate 60 and
                // rate 70 gives 35, half the pacer rate.
                int inserterRate = _pacerRate;
                if (inserterRate < (_heartRateParam.paramValue - 5))
                {
                    inserterRate = (int)(_heartRateParam.paramValue - 5);
                }
                else
                {
                    inserterRate /= 2;
                }
                if (_pacingSpikeInserter != null)
                {
                    // Time in ms, capture flag 1 or 0, and inserter rate, separated by ESC
                    // characters.
                    _pacingSpikeInserter.paramValue = (time.ToString() + "\x1b" + (cap ? "1" : "0") + "\x1b" + inserterRate.ToString());
                }
                if (_pacing != null)
                {
                    _pacing.paramValue = true;
                }
                if (_pacingCapture != null)
                {
                    _pacingCapture.paramValue = cap;
                }
                // Stored in centiseconds for comparison with _centiSeconds in OnTimerTick.
                _lastPacingSpike = (int)(time / 10);
            }
        }

        /// <summary>
        /// Clears any charge, then starts or stops the manual machine to match. Disabling also
        /// stops the auto machine, sound and metronome; enabling goes through SetAnalyze(false),
        /// which restarts manual mode when power is on.
        /// </summary>
        public void EnableStateMachine(bool enable)
        {
            this.ClearCharging();

            _isEnabled = enable;
            if (enable && _manualStateMachine.IsStopped)
            {
                _manualStateMachine.Start(ManualDefibState.Start);
            }
            else if (!enable && !_manualStateMachine.IsStopped)
            {
                _manualStateMachine.Stop();
            }
            if (!enable)
            {
                _autoStateMachine.Stop();
                StopSound();
                StopMetronome();
            }
            else
            {
                SetAnalyze(false);
            }
        }
        /// <summary>
        /// The state machines are enabled or disabled before the base power state changes.
        /// </summary>
        public override void SetPower(bool p)
        {
            EnableStateMachine(p);
            base.SetPower(p);
        }

        public void SetECGLead(int newLead)
        {
            if(_pmDefibFunctions == null)
            {
                return;
            }
            _pmDefibFunctions.SetECGLead(newLead);
        }
        /// <summary>
        /// Returns -1 when the lead parameter was not created.
        /// </summary>
        public int GetECGLead()
        {
            if(_ecgLead == null)
            {
                return -1;
            }
            return _ecgLead.paramValue;
        }
    }
}
