/*
 * Simulates the control logic of a defibrillator monitor. It mirrors server-side simulation
 * parameters (power, pad and ECG attachment, rhythm, heart rate, a centisecond clock, NBP, alarms,
 * volumes, pause) and drives an automatic-mode state machine whose per-state entry handlers play
 * voice prompts, time CPR intervals, analyse the rhythm, charge and discharge. The constructor
 * only builds the transition tables and handlers; SetupParameters must run afterwards, because the
 * handlers read _centiSeconds and other parameter fields that stay null until then. Parameter
 * listeners such as PM_PowerModeChanged and padsAttachedChanged feed triggers into the machine,
 * and each state schedules its own timed follow-up through the shared _autoStateRepeater, which is
 * stopped before every state change. Prompts run as a playlist on a worker thread that hands each
 * clip to the WPF dispatcher, while charge tones and the metronome use separate players, and
 * visible changes end in NotifyDefibChange.
 */
using ElteNoPublic.Tools;
using FensaRel.Properties;
using NetClientLib;
using NetParamLibCS;
using NetRpcLib;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace FensaRel.ManualDefib
{
    /// <summary>
    /// Virtual members (NotifyDefibChange, SetPower, SetupParameters, padsAttachedChanged,
    /// PM_PowerModeChanged, OnSessionStarted, IsEnabled, QrsEcgSync, ecgAttachedChanged) are the
    /// points a derived class can override; IsEnabled returns true here, so switching power on
    /// always starts automatic mode unless it is overridden.
    /// </summary>
    public class DefibManager
    {
        /// <summary>
        /// Result of Analyze. The Analysing state treats both Shock and ShockSynced as shockable
        /// and records which one it got in _isSynced, which later decides the synchronization
        /// reported by Discharge.
        /// </summary>
        public enum AnalyzedSuggestionEnum
        {
            NoAction,
            Shock,
            ShockSynced
        }

        /// <summary>
        /// States of the automatic-mode machine; every one of them has a transition table
        /// registered in the constructor, and most have an entry handler that plays a prompt and
        /// starts a timed follow-up on the repeater.
        /// </summary>
        public enum AutoDefibState
        {
            Off,
            On,
            InitialCPR,
            InitialCheckElectrodes, // Check electrodes under initial CPR
            Analysing,
            Charging,
            CheckElectrodes, // Trying to analyse, but no electrodes attached
            ReadyToShock,
            NoShockAction,
            Shock, // Discharge
            ShockNotPressed,
            CprTimeout, // Continue CPR while checking electrodes if reapplied
            StopCPR, // Tell the user to stop doing CPR for a bit
            DischargeWaitForSync, // wait for qrs, if not in time, CPR timout
            Manual,
            ManualCharge,
            ManualReadyToShock
        }

        /// <summary>
        /// Inputs to the machine: PadsApplied and PadsRemoved come from padsAttachedChanged and
        /// from entry handlers re-checking the pads, ContinueTrigger is fired by timed repeater
        /// callbacks to move on, QrsSync comes from QrsEcgSync, and PowerOn from power-on handling;
        /// the others are not fired inside this class.
        /// </summary>
        public enum AutoDefibTriggers
        {
            ForceAnalyse,
            ForceManual,
            SyncedShock,
            QrsSync,
            PowerOn,
            ShockButton,
            PadsApplied,
            PadsRemoved,
            AnalysedShockable,
            AnalysedNotShockable,
            ShockButtonTimeout,
            ContinueTrigger
        }

        /// <summary>
        /// Prompts understood by PlaySound(SoundsEnum): each selects a display text and a list of
        /// clips, while ChargeTone and ChargedTone play on the separate charge player and leave the
        /// display text untouched.
        /// </summary>
        public enum SoundsEnum
        {
            ChargeTone,
            ChargedTone,
            FP1_ApplyPads,
            FP1_ApplyPads_NoFollowup,
            FP2_ApplyPadsRepeater,
            FP4_PressPadsRepeater,
            FP5_Analyse,
            P10_ShockAdvised,
            FP6_FP14a_AnalysingNoShockAdvised,
            FP14b_ShockButtonNotPressed,
            FP14d_FP30_Paused_BeginCPR,
            FP30_BeginCPR,
            FP13a_ShockDelivered,
            FP13_ShockDelivered,
            FP12_DeliverShock,
            P40_StopCPR,
            AEDManualMode,
            AEDManualCharge,
            AEDManualReadyToShock
        }


        /// <summary>
        /// Shocks counted since the last power change; Discharge increments it through ShockCount,
        /// and SetPower resets it to 0 only when the power value actually changes.
        /// </summary>
        protected int _shockCount;

        /// <summary>
        /// The setter notifies change callbacks so the displayed shock count follows every
        /// increment or reset.
        /// </summary>
        public int ShockCount
        {
            get
            {
                return _shockCount;
            }
            set
            {
                _shockCount = value;
                NotifyDefibChange();
            }
        }

        /// <summary>
        /// Host callbacks for dialogs, sync mode, ECG visibility, QCPR and heart rate; PowerIsOn
        /// reports false while this is null.
        /// </summary>
        protected IDefibFunctions _pmDefibFunctions;

        /// <summary>
        /// All parameter mirrors below are created in SetupParameters and stay null before it runs,
        /// which is why many accessors test for null first.
        /// </summary>
        protected ParameterDocValue<int> _alarmsOnParam;
        protected ParameterDocValue<int> _alarmsSilencedParam;

        protected ParameterDocEventBool _trigger12LeadParam;
        protected ParameterDocValue<int> _pmShow12LeadEcgParam;

        /// <summary>
        /// _centiSeconds is the simulation clock in hundredths of a second; CPR windows, the
        /// shock-button timeout and CPR progress are computed against it, and charging and the
        /// repeater use it multiplied by 10 as milliseconds.
        /// </summary>
        protected ParameterVariableDouble _heartRateParam;
        protected ParameterVariableEnum _basicRhythm;
        protected ParameterVariableInteger _centiSeconds;
        /// <summary>
        /// padsAttachedChanged treats either _padsAttached or _3leadAttached as attached, but
        /// IsPadsAttached, used by the state handlers, reads only _padsAttached.
        /// </summary>
        protected ParameterDocEventBool _padsAttached;
        protected ParameterDocEventBool _3leadAttached;
        protected ParameterDocEventBool _12leadAttached;
        protected ParameterDocValue<int> _fastforward;
        protected ParameterDocValue<int> _metronomeParam;
        /// <summary>
        /// A null _PM_PowerMode means the platform offers no power mode: SetPower then shows a
        /// message and PowerIsOn stays false.
        /// </summary>
        protected ParameterDocValue<bool> _PM_PowerMode;
        protected ParameterDocValue<bool> _PM_QCPRFeedbackShown;
        private ParameterDocValue<string> _runningEcgTextChanged;
        private ParameterDocEventBool _sessionStart;
        /// <summary>
        /// Selects which event Discharge reports to the server.
        /// </summary>
        private ParameterDocEventBool _isPatientCaseMode;

        /// <summary>
        /// The NBP values are integer flags where zero means off; TriggerNBP writes _nbpMeasuring,
        /// _nbpEndMeasuring and _nbpStat.
        /// </summary>
        protected ParameterDocEventBool _nbpSensor;
        protected ParameterDocValue<int> _nbpOn;
        protected ParameterDocValue<int> _nbpMeasuring;
        protected ParameterDocValue<int> _nbpStat;
        protected ParameterDocValue<int> _nbpEndMeasuring;

        protected ParameterDocValue<int> _alarmVolume;
        protected ParameterDocValue<int> _defibMonitorVolume;

        /// <summary>
        /// While true, GetPowerOnTime stops advancing and OnPauseChanged pauses the players.
        /// </summary>
        protected ParameterDocEventBool _pauseDoc;


        /// <summary>
        /// Parameter list that every mirror in SetupParameters is created in, fetched once for all
        /// instances.
        /// </summary>
        protected static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");
        /// <summary>
        /// Start of the current running stretch; GetPowerOnTime adds the time since this moment to
        /// the whole seconds already banked in _powerOnTimeStore.
        /// </summary>
        protected DateTime _powerOnTime = DateTime.Now;
        /// <summary>
        /// Defaults to true until ReadConfig replaces it; the CPR states start the metronome only
        /// while it is true.
        /// </summary>
        private bool _useMetronomeDuringCPR = true;

        /// <summary>
        /// Bounds of the current CPR window in centiseconds, set on entry to InitialCPR or
        /// CprTimeout and read by the timers there and by GetCPRProgressPercent.
        /// </summary>
        protected int _cprTimeoutStartInCentiseconds;
        protected int _cprTimeoutStopInCentiseconds;
        /// <summary>
        /// Energy passed to Discharge: 150 after a shockable analysis and at session start, 50
        /// after a synced shock while the automatic machine is stopped.
        /// </summary>
        protected int _energy = 150;
        protected int _powerOnTimeStore;
        private bool _showDefibMediaFileButtons;
        /// <summary>
        /// Loaded by ReadConfig; zero or a negative value makes the matching CPR state skip its
        /// interval.
        /// </summary>
        private int _defibInitialSecondsOfCPR;
        private int _defibCyclicSecondsOfCPR;
        /// <summary>
        /// Language subfolder of the sound resources used for the spoken clips and the breathing
        /// clip of the metronome.
        /// </summary>
        private string localizedSoundsFolder = "";
        public event PadsAttachedChanged PadsAttached;
        /// <summary>
        /// Set from the analysis result and read by the Shock state and Discharge.
        /// </summary>
        protected bool _isSynced;
        /// <summary>
        /// Signalled by the MediaOpened and MediaFailed handlers so the playlist thread can wait
        /// for each clip; created lazily by the first playlist.
        /// </summary>
        private System.Threading.AutoResetEvent _mediaPlayerOpenedEvent = null;


        public event PowerOnChanged PowerOn;
        public event QCPRFeedbackChanged QCPRFeedbackShown;
        /// <summary>
        /// Raised by NotifyDefibChange and OnSessionStarted; subscribers register through the
        /// Add/Remove callback methods.
        /// </summary>
        private event Action _defibChangeEvent;
        private event Action _sessionChangeEvent;
        /// <summary>
        /// The field initializers for _autoStateMachine, _autoStateRepeater and both players run
        /// before this body, even though they are declared further down, so the handlers can be
        /// attached to them here.
        /// </summary>
        public DefibManager(IDefibFunctions defibFuncs)
        {
            _pmDefibFunctions = defibFuncs;

            // _defibMonitorVolume is still null at this point, so this setter has no effect and
            // the getter keeps returning 5 until SetupParameters creates the parameter.
            DefibMonitorVolume = 5;
            // No callbacks are registered yet, so the notification raised by this setter reaches
            // no subscriber.
            ShockCount = 0;
            localizedSoundsFolder = DefibHelper.getLocalizedSoundsFolder();

            // A clip that fails to open still releases the playlist thread, which would otherwise
            // wait the full 5 s before the next clip.
            _mediaPlayer.MediaFailed += delegate { if (_mediaPlayerOpenedEvent != null) _mediaPlayerOpenedEvent.Set(); };

            _mediaPlayer.MediaOpened += delegate {

                // When the duration is unknown the delay from the previous clip stays; otherwise
                // it becomes the clip length plus half a second, e.g. a 1.2 s clip gives 1700 ms,
                // which the playlist thread sleeps before opening the next clip so clips don't cut
                // each other off.
                if (_mediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    soundsDelayInMs = System.Convert.ToInt32(_mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds);
                    soundsDelayInMs = soundsDelayInMs + 500; // add 0.5s.
                }

                if (_mediaPlayerOpenedEvent != null)
                {
                    _mediaPlayerOpenedEvent.Set();
                }
            };

            #region autoStateMachine
            // A table kept apart from the per-state ones below, mapping ForceAnalyse, PadsRemoved
            // and ForceManual to fixed targets; how StateMachine combines it with a state's own
            // table is decided there.
            this._autoStateMachine.AllowedGlobalChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                // These are only allowed in certain states
                {AutoDefibTriggers.ForceAnalyse,AutoDefibState.Analysing},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.ForceManual,AutoDefibState.Manual}
            };

            // Off ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
            this._autoStateMachine.Register(AutoDefibState.Off).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PowerOn,AutoDefibState.On}
            };

            // On or CPR ///////////////////////////////////////////////////////////////////////////////////////////////////////////
            this._autoStateMachine.Register(AutoDefibState.On).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PadsApplied,AutoDefibState.InitialCPR},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.InitialCheckElectrodes}
            };
            // Reached from On when pads are missing; only a PadsApplied trigger, from the listener
            // or from the 15 s re-check, leaves it.
            this._autoStateMachine.Register(AutoDefibState.InitialCheckElectrodes).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PadsApplied,AutoDefibState.InitialCPR}
            };
            // ContinueTrigger is fired either by the CPR window ending or immediately on entry
            // when no initial CPR is configured.
            this._autoStateMachine.Register(AutoDefibState.InitialCPR).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.Analysing}
            };

            // Analysing or CPR ///////////////////////////////////////////////////////////////////////////////////////////////////////////
            this._autoStateMachine.Register(AutoDefibState.Analysing).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.AnalysedShockable,AutoDefibState.Charging},
                {AutoDefibTriggers.AnalysedNotShockable,AutoDefibState.NoShockAction}
            };

            // Charging ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
            this._autoStateMachine.Register(AutoDefibState.Charging).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.AnalysedShockable,AutoDefibState.ReadyToShock},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.AnalysedNotShockable,AutoDefibState.NoShockAction}
            };

            // ReadyToShock ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
            this._autoStateMachine.Register(AutoDefibState.ReadyToShock).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.ShockButton,AutoDefibState.Shock},
                {AutoDefibTriggers.SyncedShock,AutoDefibState.DischargeWaitForSync},
                {AutoDefibTriggers.ShockButtonTimeout,AutoDefibState.ShockNotPressed}
            };

            // QrsSync from QrsEcgSync discharges; otherwise the 30 s timer set on entry fires
            // ContinueTrigger and the machine moves to CprTimeout without a shock.
            this._autoStateMachine.Register(AutoDefibState.DischargeWaitForSync).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
                   {
                       { AutoDefibTriggers.QrsSync,AutoDefibState.Shock},
                       { AutoDefibTriggers.ContinueTrigger,AutoDefibState.CprTimeout}
                   };

            // All CPR states ///////////////////////////////////////////////////////////////////////////////////////////////////////////////

            this._autoStateMachine.Register(AutoDefibState.CheckElectrodes).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
                   {
                       { AutoDefibTriggers.PadsApplied,AutoDefibState.Analysing},
                   };

            // After the no-shock prompt the 6.5 s timer moves on to a CPR interval.
            this._autoStateMachine.Register(AutoDefibState.NoShockAction).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.CprTimeout},
                {AutoDefibTriggers.PadsRemoved, AutoDefibState.CheckElectrodes}
            };

            // Every shock, automatic or manual, is followed by a CPR interval.
            this._autoStateMachine.Register(AutoDefibState.Shock).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.CprTimeout}
            };

            // Its timer leads to StopCPR; pad triggers arriving before that jump straight to
            // CheckElectrodes or Analysing, which is also how the entry handler skips the interval
            // when cyclic CPR is configured to zero.
            this._autoStateMachine.Register(AutoDefibState.CprTimeout).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.StopCPR},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.PadsApplied,AutoDefibState.Analysing}

                            };

            // Left only through a pad trigger, either from its own 4.5 s timer or from an earlier
            // pad change.
            this._autoStateMachine.Register(AutoDefibState.StopCPR).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes},
                {AutoDefibTriggers.PadsApplied,AutoDefibState.Analysing}
            };

            // After the prompt the 4 s timer moves on to a CPR interval.
            this._autoStateMachine.Register(AutoDefibState.ShockNotPressed).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.CprTimeout}
            };

            // Manual ///////////////////////////////////////////////////////////////////////////////////////////////////////////////

            this._autoStateMachine.Register(AutoDefibState.Manual).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ForceManual,AutoDefibState.ManualCharge},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes}
            };

            // Reaches ManualReadyToShock through its own 7 s timer, matching the 7 s charge passed
            // to SetCharging.
            this._autoStateMachine.Register(AutoDefibState.ManualCharge).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ContinueTrigger,AutoDefibState.ManualReadyToShock},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes}
            };

            // ForceManual while armed goes to CprTimeout without discharging; ShockButton
            // discharges through the Shock state with whatever _energy and _isSynced currently
            // hold.
            this._autoStateMachine.Register(AutoDefibState.ManualReadyToShock).AllowedChanges = new Dictionary<AutoDefibTriggers, AutoDefibState>()
            {
                {AutoDefibTriggers.ForceManual,AutoDefibState.CprTimeout},
                {AutoDefibTriggers.ShockButton,AutoDefibState.Shock},
                {AutoDefibTriggers.PadsRemoved,AutoDefibState.CheckElectrodes}
            };

            #endregion

            #region autoStateMachineEvents
            // Aligns the repeater with the simulation clock in milliseconds and powers the machine
            // on when the device already is on; _centiSeconds must exist, so the machine must not
            // be started before SetupParameters.
            _autoStateMachine.Started += delegate
            {
                _autoStateRepeater.Sync(_centiSeconds.paramValue*10);
                if (PowerIsOn())
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PowerOn);
                }
            };

            // Silences prompts, metronome and charge tone whenever the machine stops, e.g. on
            // power off.
            _autoStateMachine.Stopped += delegate
            {
                StopSound();
                StopMetronome();
                StopChargeSound();
            };

            // Stopping the repeater here ends the leaving state's timed callback, so it can't fire
            // a trigger into the next state; each entry handler therefore starts its own repeater.
            _autoStateMachine.BeforeStateChange += delegate
            {
                StopSound();
                _autoStateRepeater.Stop();
            };

            // Runs after the new state's entry handler, so the UI is told about the state as it
            // ended up.
            _autoStateMachine.AfterStateChange += delegate
            {
                NotifyDefibChange(); // Triggers UI repaint
            };

            // On is only a routing state: it immediately moves on according to the current pad
            // attachment.
            this._autoStateMachine.Get(AutoDefibState.On).OnEnterState += delegate
            {
                _autoStateMachine.TriggerStateChange(IsPadsAttached() ? AutoDefibTriggers.PadsApplied : AutoDefibTriggers.PadsRemoved);
            };

            // The pads may already be attached on entry, in which case it moves straight on;
            // otherwise it prompts once and re-checks every 15 s, repeating the prompt while pads
            // stay missing.
            this._autoStateMachine.Get(AutoDefibState.InitialCheckElectrodes).OnEnterState += delegate
            {
                if (IsPadsAttached())
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                    return;
                }

                PlaySound(SoundsEnum.FP1_ApplyPads);
                StopChargeSound(); // when you charged you can't disconnect. But you can turn off while charging
                _autoStateRepeater.Start(15000, delegate
                {
                    if (IsPadsAttached())
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                    }
                    else
                    {
                        PlaySound(SoundsEnum.FP2_ApplyPadsRepeater);
                    }
                });
            };

            // Same pattern as InitialCheckElectrodes, but reached from the later states and
            // leading to Analysing instead of initial CPR.
            this._autoStateMachine.Get(AutoDefibState.CheckElectrodes).OnEnterState += delegate
            {
                if (IsPadsAttached())
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                    return;
                }

                PlaySound(SoundsEnum.FP4_PressPadsRepeater);
                StopChargeSound(); // when you charged you can't disconnect. But you can turn off while charging
                _autoStateRepeater.Start(15000, delegate
                {
                    if (IsPadsAttached())
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                    }
                    else
                    {
                        PlaySound(SoundsEnum.FP4_PressPadsRepeater);
                    }
                });
            };

            // Entered at 5000 cs with 120 s configured, the window becomes 5000..17000 cs, and the
            // metronome may start from 5200 cs, two seconds in, after the begin-CPR prompt.
            this._autoStateMachine.Get(AutoDefibState.InitialCPR).OnEnterState += delegate
            {
                if (_defibInitialSecondsOfCPR <= 0)
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                    return;
                }

                StopMetronome();
                PlaySound(SoundsEnum.FP30_BeginCPR);

                _cprTimeoutStartInCentiseconds = _centiSeconds.paramValue;
                _cprTimeoutStopInCentiseconds = _centiSeconds.paramValue + (_defibInitialSecondsOfCPR*100);
                // Start metronome after some sounds
                int earliestStart = _centiSeconds.paramValue + 200;
                // Captured per entry, so the metronome is started at most once per CPR window even
                // if the user stops it afterwards.
                bool firstRepeat = true;
                _autoStateRepeater.Start(1000, delegate
                {
                    // Checked every second; the metronome is started only if it is not already
                    // playing and ReadConfig enabled auto metronome.
                    if (firstRepeat && !metronomeIsPlaying && _useMetronomeDuringCPR && _centiSeconds.paramValue >= earliestStart)
                    {
                        firstRepeat = false;
                        ToggleMetronome();
                    }
                    // The window end is tested with a strict greater-than, so the transition
                    // happens on the first check after the stop time.
                    if (_centiSeconds.paramValue > _cprTimeoutStopInCentiseconds)
                    {
                        StopMetronome();
                        PlaySound(SoundsEnum.P40_StopCPR);
                        // Blocks the repeater callback for 2.5 s so the stop prompt can play; the
                        // transition that follows runs BeforeStateChange, whose StopSound would
                        // otherwise abort it at once.
                        Thread.Sleep(2500);
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                    }
                });
            };

            // The metronome stops first because analysis requires a pause in CPR; without shock
            // pads the machine moves to CheckElectrodes instead of analysing.
            this._autoStateMachine.Get(AutoDefibState.Analysing).OnEnterState += delegate
            {
                StopMetronome();

                if (!IsPadsAttached())
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
                    return;
                }

                PlaySound(SoundsEnum.FP5_Analyse);
                // The verdict is taken 9 s after the prompt starts, from the rhythm and heart rate
                // at that moment.
                _autoStateRepeater.Start(9000, delegate
                {
                    var sugg = Analyze();
                    if (sugg == AnalyzedSuggestionEnum.Shock || sugg == AnalyzedSuggestionEnum.ShockSynced)
                    {
                        // A fresh shockable result always resets the energy to 150, undoing any 50
                        // left by an earlier synced shock.
                        _energy = 150;
                        _isSynced = sugg == AnalyzedSuggestionEnum.ShockSynced;
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.AnalysedShockable);
                    }
                    else
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.AnalysedNotShockable);
                    }
                });
            };

            // Plays the no-shock prompt and after 6.5 s moves to a CPR interval.
            this._autoStateMachine.Get(AutoDefibState.NoShockAction).OnEnterState += delegate
            {
                PlaySound(SoundsEnum.FP6_FP14a_AnalysingNoShockAdvised);
                _autoStateRepeater.Start(6500, delegate
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                });
            };

            // The charge tone keeps playing under the spoken prompt because StopSound, called for
            // the prompt, stops only the prompt player.
            this._autoStateMachine.Get(AutoDefibState.Charging).OnEnterState += delegate
            {
                // Makes Tick fill ChargePercent from 0 to 100 over 7 s of simulation time.
                SetCharging(7000);
                PlaySound(SoundsEnum.ChargeTone);

                PlaySound(SoundsEnum.P10_ShockAdvised);
                // Check again after 8 seconds
                _autoStateRepeater.Start(8000, delegate
                {
                    // Re-analyses after charging: if the rhythm changed to non-shockable the
                    // machine goes to NoShockAction and the Charging leave handler drops the
                    // charge.
                    var sugg = Analyze();
                    if (sugg == AnalyzedSuggestionEnum.Shock || sugg == AnalyzedSuggestionEnum.ShockSynced)
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.AnalysedShockable);
                    }
                    else
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.AnalysedNotShockable);
                    }
                });
            };

            #region Manual State handling

            // Clears any charge left over and, without shock pads, moves on to CheckElectrodes
            // instead of announcing manual mode.
            this._autoStateMachine.Get(AutoDefibState.Manual).OnEnterState += delegate
            {
                StopMetronome();
                ClearCharging();
                if (!IsPadsAttached())
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
                    return;
                }
                PlaySound(SoundsEnum.AEDManualMode);
            };

            // Charges for 7 s; the timer then moves to ManualReadyToShock, where the charge tone
            // is replaced by the charged tone.
            this._autoStateMachine.Get(AutoDefibState.ManualCharge).OnEnterState += delegate
            {
                SetCharging(7000);
                PlaySound(SoundsEnum.ChargeTone);
                this.PlaySound(SoundsEnum.AEDManualCharge);

                _autoStateRepeater.Start(7000, delegate
                {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                });
            };

            // The charge tone keeps running only when moving on to ManualReadyToShock, which
            // replaces it with the charged tone itself.
            this._autoStateMachine.Get(AutoDefibState.ManualCharge).OnLeaveState += delegate(AutoDefibState from, AutoDefibState to, AutoDefibTriggers trigger, object data)
            {
                if (to != AutoDefibState.ManualReadyToShock)
                {
                    StopChargeSound();
                }
            };

            // Both sounds are played on entry, the tone on the charge player and the prompt on the
            // prompt player.
            this._autoStateMachine.Get(AutoDefibState.ManualReadyToShock).OnEnterState += delegate
            {
                this.PlaySound(SoundsEnum.ChargedTone);
                this.PlaySound(SoundsEnum.AEDManualReadyToShock);
            };

            // Leaving the armed state by any trigger silences the charged tone.
            this._autoStateMachine.Get(AutoDefibState.ManualReadyToShock).OnLeaveState += delegate
            {
                StopChargeSound();
            };
            #endregion

            // ReadyToShock's own leave handler clears the charge later, so the gauge stays full
            // while the device is armed.
            this._autoStateMachine.Get(AutoDefibState.Charging).OnLeaveState += delegate(AutoDefibState from, AutoDefibState to, AutoDefibTriggers trigger, object data)
            {
                // If we are leaving charging state, but not moving to ready to shock, charge is aborted.
                if (trigger != AutoDefibTriggers.AnalysedShockable)
                {
                    ClearCharging();
                }
            };

            // Entered at 5000 cs, the timeout is 8000 cs; the 10 s repeater repeats the prompt at
            // about 6000 and 7000 cs, and about 8000 cs fires ShockButtonTimeout.
            this._autoStateMachine.Get(AutoDefibState.ReadyToShock).OnEnterState += delegate
            {
                int timeOfTimeout = _centiSeconds.paramValue+3000; // Timeout of 30 seconds

                this.PlaySound(SoundsEnum.ChargedTone);
                this.PlaySound(SoundsEnum.FP12_DeliverShock);

                _autoStateRepeater.Start(10000, delegate
                {
                    if (_centiSeconds.paramValue >= timeOfTimeout)
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ShockButtonTimeout);
                    }
                    else
                    {
                        this.PlaySound(SoundsEnum.FP12_DeliverShock);
                    }
                });
            };


            // Any exit from ReadyToShock, whether shock, timeout, pad removal or sync wait, drops
            // the charge and its tone.
            this._autoStateMachine.Get(AutoDefibState.ReadyToShock).OnLeaveState += delegate
            {
                ClearCharging();
                StopChargeSound();
            };

            // After the not-pressed prompt the 4 s timer moves on to a CPR interval.
            this._autoStateMachine.Get(AutoDefibState.ShockNotPressed).OnEnterState += delegate
            {
                this.PlaySound(SoundsEnum.FP14b_ShockButtonNotPressed);
                _autoStateRepeater.Start(4000, delegate
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                });
            };

            // Discharge uses _energy and _isSynced as left by the last analysis, or as set
            // elsewhere for a manual shock, and the repeater moves to CPR after 3.2 s.
            this._autoStateMachine.Get(AutoDefibState.Shock).OnEnterState += delegate
            {
                Discharge(_energy, _isSynced);
                this.PlaySound(SoundsEnum.FP13_ShockDelivered);
                _autoStateRepeater.Start(3200, delegate
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                });
            };

            // With cyclic CPR configured to zero or less the interval is skipped and the pads
            // decide between CheckElectrodes and Analysing.
            this._autoStateMachine.Get(AutoDefibState.CprTimeout).OnEnterState += delegate
            {
                StopMetronome();
                if (_defibCyclicSecondsOfCPR <= 0)
                {
                    if (!IsPadsAttached())
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
                        return;
                    }
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                    return;
                }
                this.PlaySound(SoundsEnum.FP14d_FP30_Paused_BeginCPR);

                _cprTimeoutStartInCentiseconds = _centiSeconds.paramValue;
                _cprTimeoutStopInCentiseconds = _centiSeconds.paramValue + (_defibCyclicSecondsOfCPR*100);
                bool firstRepeat = true;

                // Checked every 4 s rather than every second as in InitialCPR, and without the 2 s
                // delay, so the window can overrun its configured end by up to about 4 s.
                _autoStateRepeater.Start(4000, delegate
                {
                    if (firstRepeat && !metronomeIsPlaying && _useMetronomeDuringCPR)
                    {
                        firstRepeat = false;
                        ToggleMetronome();
                    }
                    if (_centiSeconds.paramValue > _cprTimeoutStopInCentiseconds)
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                    }
                });
            };


            // Announces the end of CPR and, after 4.5 s for the prompt, routes by pad attachment,
            // which leads to Analysing or CheckElectrodes.
            this._autoStateMachine.Get(AutoDefibState.StopCPR).OnEnterState += delegate
            {
                if (metronomeIsPlaying)
                {
                    StopMetronome();
                }

                this.PlaySound(SoundsEnum.P40_StopCPR);
                _autoStateRepeater.Start(4500, delegate
                {
                    if (!IsPadsAttached())
                    {
                        _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
                        return;
                    }
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
                });
            };

            // Waits at most 30 s for QrsEcgSync before falling back to CPR.
            this._autoStateMachine.Get(AutoDefibState.DischargeWaitForSync).OnEnterState += delegate
            {
                _autoStateRepeater.Start(30000, delegate
                {
                    _autoStateMachine.TriggerStateChange(AutoDefibTriggers.ContinueTrigger);
                });
            };

            #endregion
        }

        /// <summary>
        /// Runs the callbacks synchronously on the calling thread; it is called from state
        /// handlers, parameter listeners and dispatcher code alike.
        /// </summary>
        protected virtual void NotifyDefibChange()
        {
            if (_defibChangeEvent != null)
            {
                _defibChangeEvent();
            }
        }

        /// <summary>
        /// Session callbacks run at the end of OnSessionStarted.
        /// </summary>
        public void AddSessionChangeCallback(Action callback)
        {
            _sessionChangeEvent += callback;
        }

        public void RemoveSessionChangeCallback(Action callback)
        {
            _sessionChangeEvent -= callback;
        }

        /// <summary>
        /// Defib change callbacks run from NotifyDefibChange after almost every visible change.
        /// </summary>
        public void AddDefibChangeCallback(Action callback)
        {
            _defibChangeEvent += callback;
        }

        public void RemoveDefibChangeCallback(Action callback)
        {
            _defibChangeEvent -= callback;
        }

        /// <summary>
        /// Scale 0..10, turned into a player volume by multiplying by 0.1, e.g. 5 gives 0.5;
        /// without the parameter it reads 5 and writes are dropped.
        /// </summary>
        public int DefibMonitorVolume
        {
            get
            {
                return _defibMonitorVolume != null ? _defibMonitorVolume.paramValue : 5;
            }
            set
            {
                if (_defibMonitorVolume != null)
                    _defibMonitorVolume.paramValue = value;
            }
        }
        /// <summary>
        /// Set by PlaySound to the text of the current prompt and cleared by StopSound.
        /// </summary>
        public string DisplayText { get; set; }

        public string MultiFunctionButton1Text { get; set; }

        public string MultiFunctionButton2Text { get; set; }

        /// <summary>
        /// Read from configuration by ReadConfig; only a value of 1 makes it true.
        /// </summary>
        public bool ShowDefibMediaFileButtons
        {
            get { return _showDefibMediaFileButtons; }
        }

        /// <summary>
        /// Exposes the machine so callers can fire triggers that this class never fires itself,
        /// such as ShockButton or ForceManual.
        /// </summary>
        public StateMachine<AutoDefibState, AutoDefibTriggers> AutoModeStateMachine
        {
            get
            {
                return _autoStateMachine;
            }
        }

        /// <summary>
        /// Shared by all state handlers; the repeater carries the one timed callback of the current
        /// state.
        /// </summary>
        protected StateMachine<AutoDefibState, AutoDefibTriggers> _autoStateMachine = new StateMachine<AutoDefibState, AutoDefibTriggers>();
        protected StateRepeater _autoStateRepeater = new StateRepeater();
        /// <summary>
        /// _mediaPlayer plays prompts and is locked around its calls; _chargeSoundPlayer is
        /// separate so charge tones survive StopSound.
        /// </summary>
        private MediaPlayer _mediaPlayer = new MediaPlayer();
        private MediaPlayer _chargeSoundPlayer = new MediaPlayer();

        /// <summary>
        /// Entered at 1234 cs with 7000 ms, the charge runs from 12340 ms to 19340 ms, the
        /// millisecond scale that Tick expects.
        /// </summary>
        protected void SetCharging(int timeToFullyChargedMs)
        {
            ChargePercent = 0;
            _chargingStart = _centiSeconds.paramValue*10;
            _chargingDone = ((_centiSeconds.paramValue*10)+timeToFullyChargedMs);
        }

        /// <summary>
        /// Setting start and end equal makes Tick stop updating ChargePercent.
        /// </summary>
        protected void ClearCharging()
        {
            ChargePercent = 0;
            _chargingDone = 0;
            _chargingStart = 0;
        }

        /// <summary>
        /// Needs SetupParameters to have run, since _isPatientCaseMode is read unguarded.
        /// </summary>
        protected void Discharge(int energy, bool synchronized)
        {
            ShockCount++;

            // The composite event carries the energy and the synchronization; the other branch
            // reports only a single event.
            if (!_isPatientCaseMode.paramValue)
			{
                NetClientManager.sGet().compositeEventsChecked(0,
                "Zalrevel.Event.Deliver shock",
                new List<EventKeyAndValues>
                    {
                        new EventKeyAndValues { eventKey = 0, eventId = "Zalrevel.Event.Shock energy level", values = new List<string> { energy.ToString() }.ToArray() },
                        new EventKeyAndValues { eventKey = 0, eventId = "Zalrevel.Event.Shock synchronization", values = new List<string> { synchronized ? "Synchronized" : "Unsynchronized" }.ToArray() }
                    }.ToArray());
            }
            else
			{
                NetClientManager.sGet().eventOccurred(new EventValue { eventId = "Use defibrillator" });
            }
            // After a synced shock given while the automatic machine is stopped, sync mode is
            // turned off on the device and the energy drops to 50 for the next shock.
            if (_isSynced && _autoStateMachine.IsStopped)
            {
                _isSynced = false;
                _energy = 50;
                _pmDefibFunctions.SetSyncMode(false);
                NotifyDefibChange();
            }
        }

        /// <summary>
        /// Writes straight to the parameter, with no power check.
        /// </summary>
        public void SetAlarmVolume(int vol)
        {
            _alarmVolume.paramValue = vol;
        }

        /// <summary>
        /// These mirror the same parameter names as _3leadAttached and _padsAttached and are used
        /// by ConnectECG and DisconnectECG.
        /// </summary>
        private ParameterDocEventBool ecgSensor;
        private ParameterDocEventBool ecgPadsSensor;

        /// <summary>
        /// Each sensor event fires only when the sensor is not yet attached, and the 3-lead one
        /// only while the host shows ECG; the pad sensor is attached regardless of the host.
        /// </summary>
        public void ConnectECG()
        {
            if (_pmDefibFunctions != null)
            {
                if (_pmDefibFunctions.IsECGVisible() && !ecgSensor.paramValue)
                {
                    ecgSensor.TriggerEvent(null, null);
                }
            }
            if (!ecgPadsSensor.paramValue)
            {
                ecgPadsSensor.TriggerEvent(null, null);
            }
        }

        /// <summary>
        /// Fires each sensor event only while that sensor reads as attached.
        /// </summary>
        public void DisconnectECG()
        {
            if (ecgSensor.paramValue)
            {
                ecgSensor.TriggerEvent(null, null);
            }
            if (ecgPadsSensor.paramValue)
            {
                ecgPadsSensor.TriggerEvent(null, null);
            }
        }

        /// <summary>
        /// Idle (both flags 0) starts a normal measurement; while measuring, a press requests its
        /// end; a running stat measurement is always cleared, so during stat alone the press just
        /// stops stat.
        /// </summary>
        public void TriggerNBP()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (IsNBPAttached())
            {
                // If not measuring anything show normal progress bar
                if (_nbpMeasuring.paramValue == 0 && _nbpStat.paramValue == 0)
                {
                    _nbpMeasuring.paramValue = 1;
                }
                // If measuring already, use the next new measure button as stop
                else if (_nbpMeasuring.paramValue != 0)
                {
                    _nbpEndMeasuring.paramValue = 1;
                }
                // If measuring stat, stop using the normal measure button
                if (_nbpStat.paramValue != 0)
                {
                    _nbpStat.paramValue = 0;
                }
            }
        }

        /// <summary>
        /// Unlike most triggers below, this one works without power.
        /// </summary>
        public void TriggerSettings()
        {
            if (_pmDefibFunctions != null)
            {
                _pmDefibFunctions.ShowMainSetup();
            }
        }

        public void TriggerPrint()
        {
            if (!PowerIsOn())
            {
                return;
            }
        }

        public void TriggerScreenshot()
        {
            if (!PowerIsOn())
            {
                return;
            }
        }

        /// <summary>
        /// Does nothing while the power is off; the toggle flag is passed on to the host.
        /// </summary>
        public void TriggerShowMedia(bool toggle = false)
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_pmDefibFunctions != null)
            {
                _pmDefibFunctions.ShowMedia(toggle);
            }
        }

        public void TriggerShowXRay(bool toggle = false)
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_pmDefibFunctions != null)
            {
                _pmDefibFunctions.ShowXRays(toggle);
            }
        }

        public void TriggerShowLabs(bool toggle = false)
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_pmDefibFunctions != null)
            {
                _pmDefibFunctions.ShowLabs(toggle);
            }
        }

        /// <summary>
        /// Fires the 12-lead event only while powered and after SetupParameters created the
        /// parameter.
        /// </summary>
        public void Trigger12Lead()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_trigger12LeadParam == null)
            {
                return;
            }
            _trigger12LeadParam.TriggerEvent(null, null);
        }

        /// <summary>
        /// Flips between 0 and 1; any nonzero value counts as silenced and becomes 0.
        /// </summary>
        public void TriggerAlarmPause()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_alarmsSilencedParam == null)
            {
                return;
            }
            if (_alarmsSilencedParam.paramValue == 0)
            {
                _alarmsSilencedParam.paramValue = 1;
            }
            else
            {
                _alarmsSilencedParam.paramValue = 0;
            }
        }

        /// <summary>
        /// Same flip as TriggerAlarmPause, applied to the alarms-on flag.
        /// </summary>
        public void TriggerAlarmOff()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_alarmsOnParam == null)
            {
                return;
            }
            if (_alarmsOnParam.paramValue == 0)
            {
                _alarmsOnParam.paramValue = 1;
            }
            else
            {
                _alarmsOnParam.paramValue = 0;
            }
        }
        /// <summary>
        /// The listener added in SetupParameters passes the new value on to QCPRFeedbackShown.
        /// </summary>
        public void TriggerShowQCPRFeedback(bool show)
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (_PM_QCPRFeedbackShown != null)
            {
                _PM_QCPRFeedbackShown.paramValue = show;
            }
        }

        /// <summary>
        /// Works on the dispatcher because the players belong to the UI thread; any exception is
        /// swallowed, leaving the metronome state unchanged.
        /// </summary>
        public void ToggleMetronome()
        {
            if (!PowerIsOn())
            {
                return;
            }
            if (!IsEnabled())
            {
                return;
            }
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Only the instance captured by the MediaEnded handler, created when the
                        // player is built, takes part in the breathing cycle; later calls make
                        // their own unused copy.
                        int breatheCount = 0;

                        // The player is built lazily on the first toggle, with the volume current
                        // at that time; later volume changes reach it through the listener in
                        // SetupParameters.
                        if (metronomePlayer == null)
                        {
                            metronomePlayer = new MediaPlayer();
                            metronomePlayer.Volume = ((float)DefibMonitorVolume) * 0.1f;
                            metronomePlayer.Open(new Uri("Resources/DefibMonitorSounds/CprMetronome.mp3", UriKind.Relative));
                            // After each clip ends it waits 0.5 s and picks the next: metronome,
                            // breathing clip, breathing clip, metronome again, as breatheCount
                            // goes 0, 1, 2 and back to 0.
                            metronomePlayer.MediaEnded += delegate
                            {
                                Thread.Sleep(500);
                                if (breatheCount < 2)
                                {
                                    metronomePlayer.Open(new Uri("Resources/DefibMonitorSounds/" + localizedSoundsFolder + "/p53.mp3", UriKind.Relative));
                                    breatheCount++;
                                }
                                else
                                {
                                    metronomePlayer.Open(new Uri("Resources/DefibMonitorSounds/CprMetronome.mp3", UriKind.Relative));
                                    breatheCount = 0;
                                }
                                metronomePlayer.Play();
                            };
                        }
                        if (metronomeIsPlaying)
                        {
                            metronomePlayer.Stop();
                        }
                        else
                        {
                            metronomePlayer.Play();
                        }
                        // The flag flips only after the player call succeeded.
                        metronomeIsPlaying = !metronomeIsPlaying;
                        NotifyDefibChange();

                       // metronomeIsPlaying is already updated, so if this write calls
                       // OnMetronomeChanged back it finds both values in agreement and does
                       // nothing.
                       if(_metronomeParam != null)
                        {
                            _metronomeParam.paramValue = metronomeIsPlaying ? 1 : 0;
                        }
                    }
                    catch
                    {

                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing when the metronome is not playing; otherwise it clears the flag first,
        /// stops the player on the dispatcher and mirrors 0 to the parameter.
        /// </summary>
        public void StopMetronome()
        {
            if (metronomeIsPlaying)
            {
                metronomeIsPlaying = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (metronomePlayer != null)
                    {
                        metronomePlayer.Stop();
                    }
                });
                NotifyDefibChange();

                if (_metronomeParam != null)
                {
                    _metronomeParam.paramValue = 0;
                }
            }
        }

        /// <summary>
        /// Reports the local flag, which can differ from the metronome parameter until
        /// OnMetronomeChanged reconciles them.
        /// </summary>
        public bool IsMetronomeOn()
        {
            return metronomeIsPlaying;
        }

        private MediaPlayer metronomePlayer;
        protected bool metronomeIsPlaying = false;


        /// <summary>
        /// Requires both the host callbacks and the power parameter; before SetupParameters it
        /// returns false.
        /// </summary>
        public bool PowerIsOn()
        {
            return _pmDefibFunctions != null && _PM_PowerMode != null && _PM_PowerMode.paramValue;
        }

        /// <summary>
        /// Writing the parameter is what PM_PowerModeChanged listens to; the local stop of sounds
        /// and repeater on power off acts at once, and the on/off event is sent even when the value
        /// did not change.
        /// </summary>
        public virtual void SetPower(bool p)
        {
            if (_PM_PowerMode == null)
            {
                MessageBox.Show(Resources.DefibMonitorNotSupportedOnPlatform);
            }
            else
            {
                if (_PM_PowerMode.paramValue != p)
                {
                    ShockCount = 0;
                }
                _PM_PowerMode.paramValue = p;
                if (!p)
                {
                    StopSound();
                    StopChargeSound();
                    if(_autoStateRepeater != null)
                    {
                        _autoStateRepeater.Stop();
                    }
                    NetClientManager.sGet().eventOccurred(new EventValue { eventId = "Zalrevel.Event.Turn off defibrillator" });
                }
                else
                {
                    NetClientManager.sGet().eventOccurred(new EventValue { eventId = "Zalrevel.Event.Turn on defibrillator" });
                }
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// With 120 s banked and 30 s since the last resume it returns 150 s; while paused only the
        /// banked seconds count, and with power off it returns zero.
        /// </summary>
        public TimeSpan GetPowerOnTime()
        {
            if (PowerIsOn())
            {
                if (_pauseDoc != null && _pauseDoc.paramValue)
                {
                    return TimeSpan.FromSeconds(_powerOnTimeStore);
                }
                return DateTime.Now - _powerOnTime + TimeSpan.FromSeconds(_powerOnTimeStore);
            }
            return new TimeSpan();
        }

        /// <summary>
        /// Aborting the playlist thread stops a prompt between clips; the player itself is stopped
        /// on the dispatcher, and the display text is cleared.
        /// </summary>
        protected void StopSound()
        {
            if (_soundArrayThread != null)
            {
                _soundArrayThread.Abort();
                _soundArrayThread = null;
            }
            // Without a WPF application there is no dispatcher to stop the player on.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        lock(_mediaPlayer)
                        {
                            _mediaPlayer.Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }));
            }
            DisplayText = "";
            NotifyDefibChange();
        }

        /// <summary>
        /// Stops only the charge player, leaving prompts and the metronome running.
        /// </summary>
        protected void StopChargeSound()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(
                    () =>
                    {
                        try
                        {
                            lock (_chargeSoundPlayer)
                            {
                                _chargeSoundPlayer.Stop();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }));
            }
        }

        /// <summary>
        /// Every prompt except the two tones first stops the previous prompt, so a new prompt
        /// replaces the old one rather than queueing behind it.
        /// </summary>
        protected void PlaySound(SoundsEnum sound)
        {
            if (sound != SoundsEnum.ChargedTone && sound != SoundsEnum.ChargeTone)
            {
                StopSound();
            }
            List<string> playlist = new List<string>();
            string general = "Resources/DefibMonitorSounds/" + localizedSoundsFolder + "/p1.mp3";
            string langpackFolder = "Resources/DefibMonitorSounds/" + localizedSoundsFolder;
            // The UI culture of the calling thread is set so the Resources texts below are looked
            // up in the simulator's locale; an invalid locale leaves the culture as it was.
            try
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Translator.SpecificLocale);
            }
            catch (Exception ex)
            {
            }
            switch (sound)
            {
                case SoundsEnum.FP1_ApplyPads:
                    DisplayText = Resources.DisplayText_FP1_ApplyPads;
                    break;
                case SoundsEnum.FP2_ApplyPadsRepeater:
                    DisplayText = Resources.DisplayText_FP2_ApplyPadsRepeater;
                    break;
                case SoundsEnum.FP4_PressPadsRepeater:
                    DisplayText = Resources.DisplayText_FP4_PressPadsRepeater;
                    break;
                case SoundsEnum.FP5_Analyse:
                    DisplayText = Resources.DisplayText_FP5_Analyses;
                    break;
                case SoundsEnum.FP6_FP14a_AnalysingNoShockAdvised:
                    DisplayText = Resources.DisplayText_p13_NoShockAdviced;
                    break;
                case SoundsEnum.P10_ShockAdvised:
                    DisplayText = Resources.DisplayText_p17_shockAdviced + " " + Resources.DisplayText_p18_charging;
                    break;
                case SoundsEnum.P40_StopCPR:
                    DisplayText = Resources.DisplayText_P40_StopCPRs;
                    break;
                case SoundsEnum.FP12_DeliverShock:
                    DisplayText = Resources.DisplayText_FP12_DeliverShock;
                    break;
                case SoundsEnum.FP13_ShockDelivered:
                    DisplayText = Resources.DisplayText_FP13_ShockDelivered;
                    break;
                case SoundsEnum.FP14b_ShockButtonNotPressed:
                    DisplayText = Resources.DisplayText_FP14b_ShockButtonNotPressed;
                    break;
                case SoundsEnum.FP14d_FP30_Paused_BeginCPR:
                    DisplayText = Resources.DisplayText_FP14d_FP30_Paused_BeginCPR;
                    break;
                case SoundsEnum.FP30_BeginCPR:
                    DisplayText = Resources.DisplayText_FP30_BeginCPR;
                    break;
                case SoundsEnum.AEDManualMode:
                    DisplayText = Resources.DisplayText_AEDManualMode;
                    break;
                case SoundsEnum.AEDManualCharge:
                    DisplayText = Resources.DisplayText_AEDManualCharge;
                    break;
                case SoundsEnum.AEDManualReadyToShock:
                    DisplayText = Resources.DisplayText_AEDManualReadyToShock;
                    break;
                case SoundsEnum.ChargeTone:
                case SoundsEnum.ChargedTone:
                    break;
                // FP1_ApplyPads_NoFollowup and FP13a_ShockDelivered have no case here, so they
                // blank the display text.
                default:
                    DisplayText ="";
                    break;
            }
            NotifyDefibChange();

            // The two tones play directly on the charge player and add nothing to the playlist, so
            // the worker started at the end finishes without playing anything.
            switch (sound)
            {
                case SoundsEnum.ChargeTone:
                    Application.Current.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            try
                            {
                                lock (_chargeSoundPlayer)
                                {
                                    _chargeSoundPlayer.Volume = ((float)DefibMonitorVolume) * 0.1f;
                                    _chargeSoundPlayer.Open(new Uri("Resources/DefibMonitorSounds/ChargeTone500_1000_7s.mp3", UriKind.Relative));
                                    _chargeSoundPlayer.Play();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }));
                    break;
                case SoundsEnum.ChargedTone:
                    Application.Current.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            try
                            {
                                lock (_chargeSoundPlayer)
                                {
                                    _chargeSoundPlayer.Volume = ((float)DefibMonitorVolume) * 0.1f;
                                    _chargeSoundPlayer.Open(new Uri("Resources/DefibMonitorSounds/ChargedTone_1000_30s.mp3", UriKind.Relative));
                                    _chargeSoundPlayer.Play();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }));
                    break;
                case SoundsEnum.FP1_ApplyPads_NoFollowup:
                    playlist.Add(langpackFolder + "/p1.mp3"); // Apply two shock electrodes.
                    break;
                case SoundsEnum.FP1_ApplyPads:
                    {
                        playlist.Add(langpackFolder + "/p1.mp3"); // Apply two shock electrodes.
                        playlist.Add(langpackFolder + "/p2.mp3"); // Shock electrodes
                        break;
                    }
                case SoundsEnum.FP2_ApplyPadsRepeater:
                    {
                        playlist.Add(langpackFolder + "/p3.mp3"); // If electrodes are not attached, Apply electrodes otherwise select shock or cancel.
                        playlist.Add(langpackFolder + "/p4.mp3"); // Then push shock button
                        break;
                    }
                case SoundsEnum.FP4_PressPadsRepeater:
                    {
                        playlist.Add(langpackFolder + "/p7.mp3"); // Apply then push shock button
                        break;
                    }
                case SoundsEnum.FP5_Analyse:
                    {
                        playlist.Add(langpackFolder + "/p8.mp3"); // Analysing
                        playlist.Add(langpackFolder + "/p9.mp3"); // Stand clear.
                        break;
                    }
                case SoundsEnum.FP6_FP14a_AnalysingNoShockAdvised:
                    {
                        playlist.Add(langpackFolder + "/p8.mp3"); // Analysing
                        playlist.Add(langpackFolder + "/p13.mp3"); // No shock advised.
                        break;
                    }
                case SoundsEnum.P10_ShockAdvised:
                    {
                        playlist.Add(langpackFolder + "/p17.mp3"); // Shock advised.
                        playlist.Add(langpackFolder + "/p18.mp3"); // Charging
                        playlist.Add(langpackFolder + "/p19.mp3"); // Stand clear.
                        break;
                    }
                case SoundsEnum.FP12_DeliverShock:
                    {
                        playlist.Add(langpackFolder + "/p21.mp3"); // deliver shock
                        playlist.Add(langpackFolder + "/p22.mp3"); // Push shock button
                        break;
                    }
                case SoundsEnum.FP13a_ShockDelivered:
                    {
                        playlist.Add("Resources/DefibMonitorSounds/ShockDischarged.mp3"); // Shock delivered
                        break;
                    }
                case SoundsEnum.FP13_ShockDelivered:
                    {
                        playlist.Add("Resources/DefibMonitorSounds/ShockDischarged.mp3"); // Shock delivered
                        playlist.Add(langpackFolder + "/p23.mp3"); // Start CPR
                        break;
                    }
                case SoundsEnum.FP14b_ShockButtonNotPressed:
                    {
                        playlist.Add(langpackFolder + "/p27.mp3"); // Shock button not pressed.
                        break;
                    }
                case SoundsEnum.FP14d_FP30_Paused_BeginCPR:
                    {
                        playlist.Add(langpackFolder + "/p24.mp3"); // Continue CPR
                        playlist.Add(langpackFolder + "/p39.mp3"); // Pause ends. Begin CPR.
                        break;
                    }
                case SoundsEnum.FP30_BeginCPR:
                    {
                        playlist.Add(langpackFolder + "/p39.mp3"); // Pause ends. Begin CPR.
                        break;
                    }

                case SoundsEnum.P40_StopCPR:
                    {
                        playlist.Add(langpackFolder + "/p40.mp3"); // Stop CPR
                        break;
                    }
                // Sounds without a case here, including the three manual-mode prompts, play the
                // general p1 clip.
                default:
                    {
                        playlist.Add(general);
                        break;
                    }
            }
            this.PlaySound(playlist);
        }

        /// <summary>
        /// For [p8, p9]: the delay starts at 0 so p8 opens at once, the thread waits up to 5 s for
        /// the open, MediaOpened sets the delay to p8's length plus 0.5 s, and the thread sleeps
        /// that long before opening p9.
        /// </summary>
        private void PlaySound(List<string> soundArray)
        {
            // Reset here so the first clip of a new list is not delayed by the previous list's
            // last clip.
            soundsDelayInMs = 0;

            _soundArrayThread = new System.Threading.Thread(delegate()
            {
                try
                {
                    foreach (string soundPath in soundArray)
                    {
                        if(soundsDelayInMs > 0)
                        {
                            System.Threading.Thread.Sleep(soundsDelayInMs);
                        }

                        if (Application.Current != null)
                        {
                            if(_mediaPlayerOpenedEvent == null)
                            {
                                _mediaPlayerOpenedEvent = new AutoResetEvent(false);
                            }

                            // Clears any signal left from an earlier clip, so the wait below can't
                            // return before this clip has been opened.
                            _mediaPlayerOpenedEvent.Reset();

                            // BeginInvoke is asynchronous, so this thread is free to wait on the
                            // event that the opening raises on the dispatcher.
                            Application.Current.Dispatcher.BeginInvoke(new Action(
                                delegate
                                {
                                    try
                                    {
                                        lock (_mediaPlayer)
                                        {
                                            _mediaPlayer.Volume = ((float)DefibMonitorVolume) * 0.1f;
                                            _mediaPlayer.Open(new Uri(soundPath, UriKind.Relative));
                                            _mediaPlayer.Play();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }));

                            // Wait for sounds to be loaded before playing the next in the list or 5s
                            _mediaPlayerOpenedEvent.WaitOne(5000);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Clears the reference when the list ends, so a later StopSound finds no
                    // thread to abort.
                    _soundArrayThread = null;
                }
            });
            _soundArrayThread.Start();
        }

        /// <summary>
        /// Must run once before the device is used, since the state handlers and most methods rely
        /// on the fields created here.
        /// </summary>
        public virtual void SetupParameters()
        {
            ParameterMaker pm = ParameterMaker.sGet();

            _alarmsOnParam = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                ParameterListName, "alarmsOn", ParameterType.Doc);

            // Parameters created inside try/catch are optional: on failure the field stays null
            // and the null checks elsewhere skip the feature.
            try
            {
                _metronomeParam = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                        ParameterListName, "metronome", ParameterType.Doc);
                _metronomeParam.AddValueListener(OnMetronomeChanged);
            }
            catch
            {

            }

            _alarmsSilencedParam = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                ParameterListName, "alarmsSilenced", ParameterType.Doc);

            _trigger12LeadParam = (ParameterDocEventBool)pm.createServerMirrorParameter(
                ParameterListName, "artificialShow12LeadECG", ParameterType.Doc);

            _pmShow12LeadEcgParam = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                ParameterListName, "SAPS_lead12MonitorDialogLogger", ParameterType.Doc);
            _pmShow12LeadEcgParam.AddValueListener(pmShow12LeadEcgChanged);

            _heartRateParam = (ParameterVariableDouble)pm.createServerMirrorParameter(
                    ParameterListName, "heartRate", ParameterType.Var);
            _heartRateParam.AddValueListener(heartRateChanged);

            _basicRhythm = (ParameterVariableEnum)pm.createServerMirrorParameter(
                ParameterListName, "ecg", ParameterType.Var);
            // The fast forward mirror is optional; a failure here leaves the field null.
            try
            {
                _fastforward = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                       ParameterListName, "Fast Forward", ParameterType.Doc);
            }
            catch
            {

            }
            _centiSeconds = (ParameterVariableInteger)pm.createServerMirrorParameter(
                ParameterListName, "centiSeconds", ParameterType.Var);

            _padsAttached = (ParameterDocEventBool)pm.createServerMirrorParameter(
                                                                    ParameterListName, "Attach shock electrodes", ParameterType.Doc);
            _padsAttached.AddValueListener(padsAttachedChanged);

            _3leadAttached = (ParameterDocEventBool)pm.createServerMirrorParameter(
                ParameterListName, "Attach 3-lead ECG", ParameterType.Doc);
            _3leadAttached.AddValueListener(ecgAttachedChanged);

            _12leadAttached = (ParameterDocEventBool)pm.createServerMirrorParameter(
                                                    ParameterListName, "Attach 12-lead ECG", ParameterType.Doc);
            this._12leadAttached.AddValueListener(ecgAttachedChanged);

            // Without the power parameter PowerIsOn stays false and SetPower only shows its
            // message.
            try
            {
                _PM_PowerMode = (ParameterDocValue<bool>)pm.createServerMirrorParameter(
                                                         ParameterListName, "PM_PowerMode", ParameterType.Doc);
                if(_PM_PowerMode != null)
                {
                    _PM_PowerMode.AddValueListener(PM_PowerModeChanged);
                }
            }
            catch
            {

            }

            // The QCPR parameter is only created when the host says QCPR feedback is possible; its
            // listener passes changes on to QCPRFeedbackShown.
            try
            {
                 if(IsQCPRFeedbackPossible)
                 {
                     _PM_QCPRFeedbackShown = (ParameterDocValue<bool>) pm.createServerMirrorParameter(ParameterListName,
                                                                                                      "PM_QCPRFeedbackShown",
                                                                                                      ParameterType.Doc);
                     if (_PM_QCPRFeedbackShown != null)
                     {
                         _PM_QCPRFeedbackShown.AddValueListener((e, a) =>
                                                                    {
                                                                        if (QCPRFeedbackShown != null)
                                                                            QCPRFeedbackShown(_PM_QCPRFeedbackShown.paramValue);
                                                                    });
                     }
                 }
            }
            catch (Exception ex)
            {
                Log.Info("Failed to setup DOC variable for _PM_QCPRFeedbackShown ");
            }

            // The running ECG text mirror gets no listener and is not read anywhere else in this
            // class.
            _runningEcgTextChanged = (ParameterDocValue<string>)pm.createServerMirrorParameter(
                   ParameterListName, "Running text", ParameterType.Doc);

            _sessionStart = (ParameterDocEventBool)ParameterMaker.sGet().createServerMirrorParameter(
                                                        ParameterListName, "Started Simulation", ParameterType.Doc);
            _sessionStart.AddValueListener(OnSessionStarted);

            // The same names as _3leadAttached and _padsAttached, requested again for ConnectECG
            // and DisconnectECG.
            ecgSensor = (ParameterDocEventBool)pm.createServerMirrorParameter(
                ParameterListName, "Attach 3-lead ECG", ParameterType.Doc);
            ecgPadsSensor = (ParameterDocEventBool)pm.createServerMirrorParameter(
                ParameterListName, "Attach shock electrodes", ParameterType.Doc);

            _nbpSensor = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "attachNIBCuff", ParameterType.Doc);
            _nbpOn = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "nbpOn", ParameterType.Doc);
            _nbpOn.AddValueListener(NBPOnChanged);
            _nbpMeasuring = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "nbpMeasuring", ParameterType.Doc);
            _nbpMeasuring.AddValueListener((o, e) => NotifyDefibChange());
            _nbpStat = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "nbpStat", ParameterType.Doc);
            _nbpEndMeasuring = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "nbpEndMeasuring", ParameterType.Doc);

            _alarmVolume = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                                                       ParameterListName, "alarmVolume", ParameterType.Doc);

            _defibMonitorVolume = (ParameterDocValue<int>)pm.createServerMirrorParameter(
                ParameterListName, "defibMonitorVolume", ParameterType.Doc);
            // Applies a new volume to all three players at once; the player that plays a clip also
            // sets the volume again when it is opened.
            _defibMonitorVolume.AddValueListener((o, e) =>
            {
                try
                {
                    int value = _defibMonitorVolume.paramValue;
                    if (_mediaPlayer != null)
                    {
                        _mediaPlayer.Volume = ((float)value) * 0.1f;
                    }
                    if (metronomePlayer != null)
                    {
                        metronomePlayer.Volume = ((float)value) * 0.1f;
                    }
                    if (_chargeSoundPlayer != null)
                    {
                        _chargeSoundPlayer.Volume = ((float)value) * 0.1f;
                    }
                    NotifyDefibChange();
                }
                catch
                {
                }
            });

            // Discharge reads this to choose which shock event it reports.
            _isPatientCaseMode = (ParameterDocEventBool)ParameterMaker.sGet().createServerMirrorParameter(
                 ParameterListName, "Enable automatic mode", ParameterType.Doc);

            _pauseDoc = (ParameterDocEventBool)pm.createServerMirrorParameter(
                ParameterListName, "Pause Simulation", ParameterType.Doc);
            _pauseDoc.AddValueListener((s, e) => OnPauseChanged());

            // The repeater is aligned with the clock before ReadConfig and the handler calls below
            // possibly start the machine.
            _autoStateRepeater.Sync(_centiSeconds.paramValue*10);
            ReadConfig();
            // Running the listeners once with null arguments applies the current server values, so
            // power, pads, 12-lead view and NBP start out in step without waiting for a change.
            PM_PowerModeChanged(null, null);
            padsAttachedChanged(null, null);
            pmShow12LeadEcgChanged(null, null);
            NBPOnChanged(null, null);

            // The metronome flag is taken from the parameter only while powered, so a stale 1 on a
            // powered-off device doesn't count as playing.
            if(_metronomeParam != null)
            {
                if(PowerIsOn())
                {
                    metronomeIsPlaying = _metronomeParam.paramValue == 1;
                }
                else
                {
                    metronomeIsPlaying = false;
                }
            }
            // Reconciles player and parameter, e.g. a 1 with the flag already set does nothing,
            // while a 0 with the flag set stops the player.
            OnMetronomeChanged(null, null);
            this.OnPauseChanged();
        }

        /// <summary>
        /// On pause the elapsed whole seconds are banked, e.g. 95.7 s adds 95, and players are
        /// paused; on resume while powered the clock restarts from now and paused clips continue.
        /// </summary>
        protected void OnPauseChanged()
        {
            if (_pauseDoc.paramValue)
            {
                _powerOnTimeStore += (int)((DateTime.Now - _powerOnTime).TotalSeconds);
                _powerOnTime = DateTime.Now;

                if (metronomePlayer != null && metronomeIsPlaying && metronomePlayer.CanPause)
                {
                    metronomePlayer.Pause();
                }

                if (this._mediaPlayer != null && this._mediaPlayer.CanPause)
                {
                    this._mediaPlayer.Pause();
                }
            }
            else if (PowerIsOn())
            {
                _powerOnTime = DateTime.Now;

                if (metronomePlayer != null && metronomeIsPlaying && metronomePlayer.Source != null)
                {
                    metronomePlayer.Play();
                }
                if (this._mediaPlayer != null && this._mediaPlayer.Source != null)
                {
                    // The prompt resumes only when it was stopped partway through, not when it had
                    // not yet started or had already ended.
                    if (this._mediaPlayer.Position.TotalMilliseconds > 0 && this._mediaPlayer.Position < this._mediaPlayer.NaturalDuration)
                    {
                        this._mediaPlayer.Play();
                    }

                }
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// False before SetupParameters, since the pause parameter does not exist yet.
        /// </summary>
        public bool SessionIsPaused()
        {
            return _pauseDoc != null && _pauseDoc.paramValue;
        }

        private void NBPOnChanged(object sender, EventArgs args)
        {
            NotifyDefibChange();
        }

        /// <summary>
        /// Drives the local metronome from the parameter: 0 stops it if playing, 1 starts it if
        /// not, and any other value is ignored.
        /// </summary>
        private void OnMetronomeChanged(object sender, EventArgs args)
        {
            if (_metronomeParam != null)
            {
                if (_metronomeParam.paramValue == 0 && this.IsMetronomeOn())
                {
                    StopMetronome();
                }
                else if (_metronomeParam.paramValue == 1 && !this.IsMetronomeOn())
                {
                    ToggleMetronome();
                }
            }
        }

        /// <summary>
        /// Makes the 12-lead trigger follow the dialog logger value, 1 meaning shown, writing only
        /// when the two disagree.
        /// </summary>
        private void pmShow12LeadEcgChanged(object sender, EventArgs args)
        {
            if (_pmShow12LeadEcgParam.paramValue == 1)
            {
                if (!_trigger12LeadParam.paramValue)
                {
                    _trigger12LeadParam.paramValue = true;
                }
            }
            else
            {
                if (_trigger12LeadParam.paramValue)
                {
                    _trigger12LeadParam.paramValue = false;
                }
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// Heart rate changes only need a repaint; Analyze reads the value when it runs.
        /// </summary>
        private void heartRateChanged(object sender, EventArgs args)
        {
            NotifyDefibChange();
        }

        protected virtual void ecgAttachedChanged(object sender, EventArgs args)
        {
            NotifyDefibChange();
        }
        /// <summary>
        /// Either shock pads or the 3-lead ECG counts as attached here, but entry handlers re-check
        /// with IsPadsAttached, so with only the 3-lead ECG an Analysing entry still moves on to
        /// CheckElectrodes.
        /// </summary>
        public virtual void padsAttachedChanged(object sender, EventArgs args)
        {
            if (_padsAttached == null || _3leadAttached == null)
            {
                return;
            }

            if (_padsAttached.paramValue || _3leadAttached.paramValue)
            {
                if (PadsAttached != null)
                {
                    PadsAttached(true);
                }
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsApplied);
            }
            else
            {
                if (PadsAttached != null)
                {
                    PadsAttached(false);
                }
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PadsRemoved);
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// On power on it reloads configuration and restarts the machine from Off, so every power
        /// cycle begins with the On routing; on power off it stops the machine, whose Stopped
        /// handler silences sounds.
        /// </summary>
        public virtual void PM_PowerModeChanged(object sender, EventArgs args)
        {
            if (PowerIsOn() && IsEnabled())
            {
                ReadConfig();
                _autoStateMachine.Start(AutoDefibState.Off);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PowerOn);
                if (PowerOn != null)
                {
                    PowerOn(true);
                }
            }
            else
            {
                _autoStateMachine.Stop();
                StopMetronome();
                if (PowerOn != null)
                {
                    PowerOn(false);
                }
            }
            NotifyDefibChange();
        }

        /// <summary>
        /// Restarts the machine only when it is already running, so a session start while the
        /// device is off doesn't power it on.
        /// </summary>
        protected virtual void OnSessionStarted(object sender, PropertyChangedEventArgs args)
        {
            ReadConfig();
            _powerOnTimeStore = 0;
            _energy = 150;
            _isSynced = false;
            if (IsEnabled() && !_autoStateMachine.IsStopped)
            {
                _autoStateMachine.Start(AutoDefibState.Off);
                _autoStateMachine.TriggerStateChange(AutoDefibTriggers.PowerOn);
            }

            if (_sessionChangeEvent != null)
            {
                _sessionChangeEvent();
            }
        }

		/// <summary>
		/// With the window from 1000 to 13000 cs and the clock at 7000 cs, it returns 100 × 6000 /
		/// 12000 = 50; outside the window it is clamped to 0 or 100, and an empty window gives 0.
		/// </summary>
		public int GetCPRProgressPercent()
        {
            if (_centiSeconds == null)
            {
                return 0;
            }
            int stopStart = _cprTimeoutStopInCentiseconds - _cprTimeoutStartInCentiseconds;
            if (stopStart <= 0)
            {
                return 0;
            }
            int percent = (100 * (_centiSeconds.paramValue - _cprTimeoutStartInCentiseconds)) / stopStart; //0 to 100
            if (percent < 0)
            {
                return 0;
            }
            if (percent > 100)
            {
                return 100;
            }
            return percent;
        }

        /// <summary>
        /// Combined with the power flag wherever the machine or metronome would start.
        /// </summary>
        public virtual bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Reads only the shock pads, not the 3-lead ECG.
        /// </summary>
        public bool IsPadsAttached()
        {
            return _padsAttached != null && _padsAttached.paramValue;
        }


        /// <summary>
        /// Asks the host each time without a null check, so it needs the host callbacks to be set.
        /// </summary>
        public bool IsQCPRFeedbackPossible
        {
            get
            {
                return _pmDefibFunctions.IsQcprFeedbackPossible();
            }

        }

        public bool IsQCPRFeedbackShown
        {
            get
            {
                return _PM_QCPRFeedbackShown != null && _PM_QCPRFeedbackShown.paramValue;
            }
        }

        /// <summary>
        /// Comes from the host, not from _heartRateParam, which Analyze uses.
        /// </summary>
        public double GetHeartRate()
        {
            return _pmDefibFunctions.GetHeartRate();
        }

        public bool IsMonitorPadsAttached()
        {
            return _3leadAttached != null && _3leadAttached.paramValue;
        }

        public bool IsMonitor12LeadsAttached()
        {
            return _12leadAttached != null && _12leadAttached.paramValue;
        }

        public bool IsNBPMeasuring()
        {
            return _nbpMeasuring != null && _nbpMeasuring.paramValue != 0;
        }

        /// <summary>
        /// Needs both the NBP switch on and the cuff sensor attached.
        /// </summary>
        public bool IsNBPAttached()
        {
            return _nbpOn != null && _nbpOn.paramValue != 0 && _nbpSensor.paramValue;
        }

        /// <summary>
        /// Called on power on, session start and in SetupParameters, so configuration changes take
        /// effect at those points; the two flags are true only for the value 1.
        /// </summary>
        protected void ReadConfig()
        {
            _defibInitialSecondsOfCPR = NetClientManager.sGet().easyGetInt("defibSecondsOfCprBeforeAnalysis", "");
            _defibCyclicSecondsOfCPR = NetClientManager.sGet().easyGetInt("defibSecondsOfCyclicCPR", "");
            _useMetronomeDuringCPR = NetClientManager.sGet().easyGetInt("defibAutoMetronome", "") == 1;
            _showDefibMediaFileButtons = NetClientManager.sGet().easyGetInt("showDefibMediaFileButtons", "") == 1;
        }

        /// <summary>
        /// In the per-state tables only DischargeWaitForSync accepts QrsSync.
        /// </summary>
        public virtual void QrsEcgSync()
        {
            _autoStateMachine.TriggerStateChange(AutoDefibTriggers.QrsSync);
        }

        /// <summary>
        /// The rhythm name is looked up from its integer code: "vf" always gives Shock, "vt" gives
        /// Shock from 180 bpm up (200 → Shock, 150 → NoAction), and any other rhythm or an
        /// exception gives NoAction.
        /// </summary>
        public AnalyzedSuggestionEnum Analyze()
        {
            try
            {
                double heartRate = _heartRateParam.paramValue;
                int pWCode = _basicRhythm.paramValue;
                string aRKey = _basicRhythm.GetNameByIntValue(pWCode);
                switch (aRKey)
                {
                    case "vf":
                        return AnalyzedSuggestionEnum.Shock;
                    case "vt":
                        if (heartRate >= 180)
                        {
                            return AnalyzedSuggestionEnum.Shock;
                        }
                        else
                        {
                            return AnalyzedSuggestionEnum.NoAction;
                        }
                    default:
                        return AnalyzedSuggestionEnum.NoAction;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while analyzing defib");
            }
            return AnalyzedSuggestionEnum.NoAction;
        }
        /// <summary>
        /// Set by MediaOpened to the last clip's length plus 0.5 s and read by the playlist thread
        /// as its pause between clips.
        /// </summary>
        private int soundsDelayInMs = 0;
        /// <summary>
        /// The running playlist thread, aborted by StopSound and cleared by the thread itself when
        /// it ends.
        /// </summary>
        Thread _soundArrayThread = null;
        /// <summary>
        /// Charge level from 0 to 100 for display, updated by Tick and reset by SetCharging and
        /// ClearCharging.
        /// </summary>
        public int ChargePercent = 0;
        /// <summary>
        /// Charge start and end in milliseconds of simulation time; equal values mean no charge is
        /// in progress.
        /// </summary>
        int _chargingStart = 0;
        int _chargingDone = 0;

        /// <summary>
        /// The time passed in must use the millisecond scale of SetCharging, e.g. with a charge
        /// from 12340 to 19340 ms, a time of 15840 gives 3500 × 100 / 7000 = 50, and times past the
        /// end are held at 100.
        /// </summary>
        protected void Tick(int time)
        {
            if (_chargingStart != _chargingDone)
            {
                var percent = (((time - _chargingStart) * 100) / (_chargingDone - _chargingStart));
                if (percent > 100)
                {
                    percent = 100;
                }
                ChargePercent = percent;
            }
        }
    }
}
