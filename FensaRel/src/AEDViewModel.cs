/*
 * Presents an AEDDefibManager to a WPF view. Button commands forward presses to the manager, and
 * every bound property reads its value from the manager each time it is asked rather than caching
 * it. Two paths raise change notifications. The manager's change callback runs NotifyStateChange,
 * which refreshes all display properties and switches the 250 ms tick timer on or off to follow
 * the manager's enabled state. Each tick refreshes only the few values that change with time. The
 * pause flag comes from a server-mirrored parameter created in SetupParameters, so IsPaused
 * reports true until that call has run.
 */
using FensaRel.AED;
using FensaRel.ManualDefib;
using Lleap.Ui.Base;
using Lleap.Ui.Base.Tools;
using NetParamLibCS;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static Lleap.Ui.Base.Base_VM;

namespace FensaRel
{
    public class AEDViewModel : Base_VM
    {
        public enum SoundsEnum
        {
            chargingClearTheVictim,
            pushTheShockButton,
            attachPads,
            checkAirwayEtc,
            noShockNeeded,
            plugInPads,
        };

        /// <summary>
        /// Resolved once, when the class is first used; SetupParameters looks up the pause
        /// parameter under this list name.
        /// </summary>
        private static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Raises time-driven refreshes every 250 ms while the manager reports itself enabled;
        /// NotifyStateChange turns it on and off.
        /// </summary>
        private System.Timers.Timer _tickTimer;
        /// <summary>
        /// True between a power button press and its release; the delayed toggle task checks it, so
        /// releasing early leaves power unchanged.
        /// </summary>
        private bool _powerIsDown;
        /// <summary>
        /// Belongs to the pending power toggle task, if any; each new press or release cancels it,
        /// so only the latest press can still toggle.
        /// </summary>
        private CancellationTokenSource _powerToggleTaskToken;

        /// <summary>
        /// Stays null until SetupParameters runs.
        /// </summary>
        private ParameterDocEventBool _sessionPause;

        private AEDDefibManager _defibManager;

        public ICommand PowerButtonUpCommand
        {
            get
            {
                return new RelayCommand((o) => 
                {
                    // Clearing the flag and cancelling the token both stop a toggle that is still
                    // waiting out its hold delay.
                    _powerIsDown = false;
                    if (_powerToggleTaskToken != null)
                        _powerToggleTaskToken.Cancel();
                    _powerToggleTaskToken = null;
                });
            }
        }

        public ICommand PowerButtonDownCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    _powerIsDown = true;
                    if (_powerToggleTaskToken != null)
                        _powerToggleTaskToken.Cancel();
                    // Any earlier pending toggle was cancelled just above, so each press gets a
                    // fresh token.
                    _powerToggleTaskToken = new CancellationTokenSource();
                    
                    // The token reaches the task as its state object and is checked after the
                    // sleep; it does not cut the sleep short.
                    Task.Factory.StartNew((c) =>
                    {
                        // Turning power on happens at once, while turning it off needs a hold:
                        // with power on the task waits 1500 ms and toggles only if the button is
                        // still down and the token was not cancelled.
                        Thread.Sleep(_defibManager != null && !_defibManager.PowerIsOn() ? 0 : 1500);
                        if (!((CancellationToken)c).IsCancellationRequested && _powerIsDown && _defibManager != null)
                            _defibManager.TogglePower();
                    }, _powerToggleTaskToken.Token);
                });
            }
        }

        public ICommand ConnectorCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    // Acts as a toggle: attached pads are disconnected, otherwise they are
                    // connected.
                    if (_defibManager.IsPadsAttached()) 
                        _defibManager.DisconnectECG();
                    else                            
                        _defibManager.ConnectECG();
                });
            }
        }

        public ICommand ShockButtonCommand
        {
            get
            {
                return new RelayCommand((o) => { _defibManager.TriggerShock(); });
            }
        }

        public ICommand MultiFunctionButton1Command
        {
            get
            {
                return new RelayCommand((o) => { _defibManager.TriggerAnalyzeOverride(); });
            }
        }

        public ICommand MultiFunctionButton2Command
        {
            get
            {
                return new RelayCommand((o) => { _defibManager.TriggerManualOverride(); });
            }
        }

        public ManualDefib.DefibMainMenuButtonsViewModel DefibMainMenu { get; set; }

        public PointCollection RoundCornerPoints { get; set; }

        //Binding fields

        public String HeartRateText    
        {
            get
            {
                // The text is blank when the rate is zero or negative, the pads are off or power
                // is off; a rate of 72.9 is truncated to 72 by the cast.
                int hr = (int)_defibManager.GetHeartRate();

                if (hr <= 0 || !IsPadsAttached || !IsPowerOn) return "";
                return hr.ToString();
            }
        }

        public String ShockCountText 
        { 
            get 
            {
                // The count is shown only while powered; otherwise the text is blank.
                if (IsPowerOn)
                    return _defibManager.GetShockCount().ToString() ?? "";
                return "";
            }
        }

        public bool ConnectBlinkStatus
        {
            get
            {
                // Blinks only while powered with no pads attached. It is true on even wall-clock
                // seconds, and the 250 ms tick re-notifies it, so the view flips within a quarter
                // second of each second change.
                if (_defibManager.IsPadsAttached()) return false;
                if (!_defibManager.PowerIsOn()) return false;
                return (DateTime.Now.Second % 2) == 0;
            }
        }

        public bool IsShockDefault                          { get { return _defibManager.IsShockDefault(); } }
        public bool IsShockPossible                         { get { return _defibManager.IsShockPossible(); } }

        public bool IsPadsAttached                          { get { return _defibManager.IsPadsAttached(); } }
        public bool IsPowerOn                               { get { return _defibManager.PowerIsOn(); } }

        public bool IsPowerHighlighted                      { get { return _defibManager.IsPowerHighlighted(); } }

        /// <summary>
        /// Any defib mode other than 0 hides the cover; ShowMultiFunctionButton1 uses the same
        /// test.
        /// </summary>
        public bool IsCoverHidden                           { get { return _defibManager.GetDefibMode() != 0; } }
        /// <summary>
        /// True in either of the two electrode-check states of the auto-mode state machine.
        /// </summary>
        public bool IsAttachPadsImageShown                  { get { return _defibManager.AutoModeStateMachine.State == ManualDefib.DefibManager.AutoDefibState.CheckElectrodes ||
                                                                           _defibManager.AutoModeStateMachine.State == ManualDefib.DefibManager.AutoDefibState.InitialCheckElectrodes; } }

        /// <summary>
        /// Treated as paused until SetupParameters has created the parameter.
        /// </summary>
        public bool IsPaused                                { get { return _sessionPause == null || _sessionPause.paramValue; } }

        public bool IsShockLEDShown                         
        {
            get
            {
                // Flashes on even seconds while a shock is possible, with the same timing as
                // ConnectBlinkStatus.
                if (IsShockPossible)
                    return (DateTime.Now.Second % 2) == 0;
                return false;
            }
        }

        public bool ShowMultiFunctionButton1                
        { 
            get 
            { 
                var mode = _defibManager.GetDefibMode();
                return mode != 0;
            } 
        }

        public bool ShowMultiFunctionButton2                
        { 
            get 
            { 
                var mode = _defibManager.GetDefibMode();
                // Only mode 2 shows the second button, a narrower case than the first button's
                // test of any mode other than 0.
                return mode == 2;
            } 
        }

        public bool ShowCPRProgress                         
        { 
            get 
            {
                var state = _defibManager.AutoModeStateMachine.State;
                // Needs power, a mode other than 0 and one of the two CPR states; the percentage
                // itself is refreshed on each tick.
                return IsPowerOn && 
                       _defibManager.GetDefibMode() != 0 &&
                       (state == ManualDefib.DefibManager.AutoDefibState.CprTimeout || state == ManualDefib.DefibManager.AutoDefibState.InitialCPR);
            } 
        }

        public int CPRProgressPercent                       { get { return _defibManager.GetCPRProgressPercent(); } }

        public bool ShowConnectPadsImage                    
        {
            get
            {
                // In mode 0 the image is always shown; in any other mode it shows only while
                // powered with no pads attached.
                if (_defibManager.GetDefibMode() == 0) return true;

                if (IsPowerOn && !IsPadsAttached) return true;

                return false;
            }
        }

        public String DisplayText                           { get { return _defibManager.DisplayText; } }
        public String MultiFunctionButton1Text              { get { return _defibManager.MultiFunctionButton1Text; } }
        public String MultiFunctionButton2Text              { get { return _defibManager.MultiFunctionButton2Text; } }

        public AEDViewModel(AEDDefibManager aDefib, Window owner)
        {
            // Builds a unit-square polygon lying outside a quarter circle of radius 1 centred at
            // (1,1). The loop steps the angle from 180 to 270 degrees in 10-degree steps, so i = 0
            // gives (0,1) and i = 9 gives (1,0); the corner points (0,1) and (0,0) close the shape
            // before and after the arc.
            this.RoundCornerPoints = new PointCollection();
            RoundCornerPoints.Add(new Point(0, 1));
            RoundCornerPoints.Add(new Point(0, 0));

            for (int i = 0; i < 10; i++)
            {
                double a3 = Math.PI * i / 18.0 + Math.PI;
                double x = 1 + Math.Cos(a3);
                double y = 1 + Math.Sin(a3);

                RoundCornerPoints.Add(new Point(x, y));
            }
            RoundCornerPoints.Add(new Point(0, 0));

            _defibManager = aDefib;
            // Every change the manager reports refreshes all bound properties and re-evaluates
            // whether the tick timer should run.
            _defibManager.AddDefibChangeCallback(() =>
            {
                this.NotifyStateChange();
            });

            DefibMainMenu = new ManualDefib.DefibMainMenuButtonsViewModel(aDefib, true, owner);
            _mediaPlayer.MediaFailed += (s, o) => 
            { 
            };

            _tickTimer = new System.Timers.Timer(250);
            _tickTimer.Elapsed += (s, e) => 
            {
                OnTimerTick();
            };
            _tickTimer.Start();
            // Starting and then disabling leaves the timer stopped; the first NotifyStateChange
            // with an enabled manager turns it on.
            _tickTimer.Enabled = false;
        }

        public override void SetupParameters()
        {
            base.SetupParameters();
            
            NetClientLib.ParameterMaker pmaker = NetClientLib.ParameterMaker.sGet();

            // Creates the pause parameter and listens for its changes; the refresh below then
            // makes IsPaused reflect it at once.
            _sessionPause = (ParameterDocEventBool)pmaker.createServerMirrorParameter(ParameterListName, "Pause Simulation", ParameterType.EVENT_BOOL);
            _sessionPause.AddValueListener(sessionPaused);

            NotifyStateChange();
        }

        protected void sessionPaused(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsPaused);
        }

        protected void NotifyStateChange()
        {
            //GUI changes, we have subscribed to, or timer timeouts
            NotifyPropertyChanged(() => IsPowerOn);
            NotifyPropertyChanged(() => IsShockDefault);
            NotifyPropertyChanged(() => IsShockPossible);
            NotifyPropertyChanged(() => IsPadsAttached);
            NotifyPropertyChanged(() => IsPaused);
            NotifyPropertyChanged(() => IsCoverHidden);

            NotifyPropertyChanged(() => DisplayText);
            NotifyPropertyChanged(() => IsPowerHighlighted);

            NotifyPropertyChanged(() => ShockCountText);
            NotifyPropertyChanged(() => HeartRateText);

            NotifyPropertyChanged(() => IsAttachPadsImageShown);
            NotifyPropertyChanged(() => ShowMultiFunctionButton1);
            NotifyPropertyChanged(() => ShowMultiFunctionButton2);
            NotifyPropertyChanged(() => MultiFunctionButton1Text);
            NotifyPropertyChanged(() => MultiFunctionButton2Text);
            NotifyPropertyChanged(() => ShowConnectPadsImage);

            NotifyPropertyChanged(() => ShowCPRProgress);
            NotifyPropertyChanged(() => CPRProgressPercent);
            NotifyPropertyChanged(() => IsShockLEDShown);

            // The timer state changes only when the manager's enabled state differs from it, so
            // repeated calls leave a running timer untouched.
            if (_defibManager.IsEnabled() && !_tickTimer.Enabled)
            {
                _tickTimer.Enabled = true;
            }
            else if (!_defibManager.IsEnabled() && _tickTimer.Enabled)
            {
                _tickTimer.Enabled = false;
            }
        }

        public void EnableStatemachine(bool enable)
        {
            _defibManager.EnableStateMachine(enable);
        }

        public void LayoutChanged(int x, int y, int w, int h)
        {
            _defibManager.ECGLayoutChanged(x, y, w, h);
        }

        #region private

        /// <summary>
        /// Runs on each timer elapse and re-notifies only the properties that depend on the clock
        /// or on the manager's own timers; everything else waits for the manager's change callback.
        /// </summary>
        private void OnTimerTick()
        {
            //Only the ones with a timer in the defibmanager can change on their own (timing events)
            NotifyPropertyChanged(() => ConnectBlinkStatus);
            NotifyPropertyChanged(() => HeartRateText);
            NotifyPropertyChanged(() => CPRProgressPercent);
            NotifyPropertyChanged(() => IsShockLEDShown);
        }

        private MediaPlayer _mediaPlayer = new MediaPlayer();

        #endregion
    }
}
