/*
 * Mirrors the simulation's session parameters (elapsed seconds, fast forward, started, paused,
 * scenario name, legacy-conversion flag) and exposes them and derived flags to the UI with change
 * notifications. SetupParameters must run before any getter that reads a parameter field. Each
 * Assign fires its callback at once, so callbacks guard against fields not yet assigned. Every
 * seconds change drives both the stopwatch timer, which counts simulation seconds rather than
 * wall-clock time, and the check that closes the fast-forward progress dialog. Fast forward is
 * tracked as a target seconds value in fastForwardStopped, set by FastForwardChanged or
 * StartPauseChanged and cleared by SecondsChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ElteNoPublic.Tools;
using NetParamLibCS;
using Zalrevel.Startup;
using NetClientLib;
using ObsaVex;
using InstructorApplication.Notes.View;
using NetRpcLib;
using System.Globalization;

namespace InstructorApplication
{
    class SessionLib : PropertyChangedBase
    {
        // Scenario name parameters
        ParameterDocValue<string> scenarioName;
        ParameterDocValue<bool> usingStrictLegacyConversion;

        public string ScenarioName { get { return scenarioName.paramValue; } } 
        public void ScenarioNameChanged()
        {
            NotifyPropertyChanged( () => ScenarioName );
        }

        public bool UsingStrictLegacyConversion { get { return usingStrictLegacyConversion.paramValue; } }
        public void UsingStrictLegacyConversionChanged()
        {
            NotifyPropertyChanged( () => UsingStrictLegacyConversion );
        }

        // Timer parameters
        bool _timerRunning;
        /// <summary>
        /// Null until the timer is first started and after a reset; TimerSeconds reports null while
        /// either total or lap time is null.
        /// </summary>
        int? _timerTotalTime;
        int? _timerLapTime;
        /// <summary>
        /// Simulation seconds value at which time was last added to the timer.
        /// </summary>
        int? _timerLastCountedTime;
        ObservableCollection<int> _timerLaps = new ObservableCollection<int>();

        public void SetupParameters()
        {
            ParameterLib.Assign( out seconds, "seconds", SecondsChanged );
            ParameterLib.Assign( out fastForward, "Fast Forward", FastForwardChanged );
            // started and paused come after seconds and fastForward, so their immediate
            // StartPauseChanged calls find those fields set; during the started call paused is
            // still null, which StartPauseChanged checks for.
            ParameterLib.Assign( out started, "Started Simulation", StartPauseChanged );
            ParameterLib.Assign( out paused, "Pause Simulation", StartPauseChanged );
            ParameterLib.Assign( out usingStrictLegacyConversion, "UsingStrictLegacyConversion", UsingStrictLegacyConversionChanged );
            ParameterLib.Assign( out scenarioName, "SAPS_ScenarioName", ScenarioNameChanged );
        }

        public int? TimerSeconds { get { return !_timerTotalTime.HasValue || !_timerLapTime.HasValue ? null : _timerTotalTime; } }
        public bool TimerIsRunning { get { return _timerRunning; } }
        public ObservableCollection<int> TimerLaps { get { return _timerLaps; } }

        /// <summary>
        /// Clears totals, laps and the running flag, so the next start begins again from zero.
        /// </summary>
        public ICommand TimerResetCommand { get { return new RelayCommand( o =>
        {
            _timerTotalTime = null;
            _timerLapTime = null;
            _timerLaps.Clear();
            _timerRunning = false;
            NotifyPropertyChanged( () => TimerIsRunning );
            NotifyPropertyChanged( () => TimerLaps );
            NotifyPropertyChanged( () => TimerSeconds );
        } ); } }
        public ICommand TimerStartCommand { get { return new RelayCommand( o =>
        {
            // Existing totals are kept, so starting after a stop resumes counting; new time is
            // counted from the current Seconds value.
            if( !_timerTotalTime.HasValue )
                _timerTotalTime = 0;
            if( !_timerLapTime.HasValue )
                _timerLapTime = 0;
            _timerLastCountedTime = Seconds;
            _timerRunning = true;

            NotifyPropertyChanged( () => TimerIsRunning );
            NotifyPropertyChanged( () => TimerLaps );
            NotifyPropertyChanged( () => TimerSeconds );

            // A zero total means a fresh start; otherwise the resume message includes the time
            // reached so far.
            if( _timerTotalTime == 0 )
                NetClientManager.sGet().logComment( Properties.Resources.Timer_Start ); // Log message
            else
            {
                var data = new SecondsConverter().Convert( _timerTotalTime, typeof( string ), "doubleMinute", CultureInfo.InvariantCulture ) as string;
                NetClientManager.sGet().logComment( String.Format( Properties.Resources.Timer_StartFormat, data ) ); // Log message
            }
        } ); } }
        public ICommand TimerStopCommand { get { return new RelayCommand( o =>
        {
            // Stopping keeps total and lap time, so TimerStartCommand can resume from them.
            _timerRunning = false;
            NotifyPropertyChanged( () => TimerIsRunning );
            NotifyPropertyChanged( () => TimerLaps );
            NotifyPropertyChanged( () => TimerSeconds );
            var data = new SecondsConverter().Convert( _timerTotalTime, typeof( string ), "doubleMinute", CultureInfo.InvariantCulture ) as string;
            NetClientManager.sGet().logComment( String.Format( Properties.Resources.Timer_Stopped, data ) ); // Log message
		} ); } }
        public ICommand TimerLapCommand { get { return new RelayCommand( o =>
        {
            if( !_timerLapTime.HasValue )
                return;
            var data = new SecondsConverter().Convert( _timerLapTime, typeof( string ), "doubleMinute", CultureInfo.InvariantCulture ) as string;
            NetClientManager.sGet().logComment( String.Format( Properties.Resources.Timer_Lap, data ) ); // Log message
            // Newest lap goes first; nothing is recorded if the timer has never been started, since
            // the lap time is null.
            _timerLaps.Insert( 0, _timerLapTime.Value );
            // The lap counter restarts from zero while the total keeps running.
            _timerLapTime = 0;
            NotifyPropertyChanged( () => TimerIsRunning );
            NotifyPropertyChanged( () => TimerLaps );
            NotifyPropertyChanged( () => TimerSeconds );
        } ); } }

        // Seconds parameter
        ParameterVariableInteger seconds;
        DateTime _lastSecondsChange = DateTime.Now;
        int fastForwardStopped=0;
        int _lastNonFastForwardedSecondsValue;

        public int Seconds { get { return seconds.paramValue; } }
        void SecondsChanged()
        {
            NotifyPropertyChanged( () => Seconds );

            // Keep last value
            var newValue = seconds.paramValue;
            if( ( DateTime.Now - _lastSecondsChange ).TotalSeconds > 0.5 ) // Fast forward changes seconds at a rate above two per second
                _lastNonFastForwardedSecondsValue = newValue;
            _lastSecondsChange = DateTime.Now;

            // Stop fast forward?
            if( fastForwardStopped > 0 && newValue >= fastForwardStopped - 5 )
            {
                // The dialog closes once seconds come within 5 of the target; a target of 160
                // closes it at 155 or later, and the EFM and manual fast-forward flags are cleared
                // with it.
                EnableProgressDialog( null, false );
                fastForwardStopped = 0;
                SessionManager.@get().IsGeneratingEFM=false;
                SessionManager.@get().IsPerformingManualFastForward=false;
            }

            // Timer running?
            if( TimerIsRunning )
            {
                // Only forward movement is counted: last counted 100 and Seconds 103 add 3 to
                // total and lap, while a drop to 90 adds nothing but still moves the baseline to
                // 90.
                if( _timerLastCountedTime < Seconds )
                {
                    var change = Seconds - _timerLastCountedTime.Value;
                    _timerTotalTime += change;
                    _timerLapTime += change;
                }
                NotifyPropertyChanged( () => TimerSeconds );
                _timerLastCountedTime = Seconds;
            }
        }

        public void FastForward()
        {
            if( SessionManager.@get().IsPerformingManualFastForward || fastForward.paramValue > 0 ) // Ignore further clicks on fast forward button
                return;
            // The manual flag is set before the parameter is written, so FastForwardChanged's
            // automatic branch, which requires the flag to be false, does not open the progress
            // dialog for this request.
            SessionManager.@get().IsPerformingManualFastForward = true;
            if( IsFastForward )
                fastForward.paramValue = 0;
            else
                fastForward.paramValue = 60;
            NotifyPropertyChanged( () => IsFastForward );
            NotifyPropertyChanged( () => CanFastForward );
        }

        // Fast forward parameter
        ParameterDocValue<int> fastForward;

        public bool IsFastForward { get { return fastForward.paramValue != 0 && started.paramValue; } }
        public bool CanFastForward { get { return !IsPaused; } }

        void FastForwardChanged()
        {
            NotifyPropertyChanged( () => IsFastForward );
            NotifyPropertyChanged( () => CanFastForward );

            // The null checks cover the immediate callback from SetupParameters, when started and
            // paused are not yet assigned. A fast forward not started by FastForward sets the
            // target to the last pre-fast-forward seconds plus the fast-forward amount, so 100
            // plus 60 gives 160.
            if( paused != null && started!=null && fastForward!=null && seconds!=null && !paused.paramValue && started.paramValue && fastForward.paramValue>0 && !SessionManager.@get().IsPerformingManualFastForward )
            {
                fastForwardStopped = _lastNonFastForwardedSecondsValue + fastForward.paramValue;
                EnableProgressDialog( Properties.Resources.FastForward_Normal, true );
            }
            if( fastForward.paramValue == 0 )
            {
                // When fast forward ends, a pending target drops to the last normal seconds value,
                // so the next seconds change meets the 5-second margin in SecondsChanged and
                // closes the dialog.
                SessionManager.@get().IsPerformingManualFastForward=false;
                if( fastForwardStopped > 0 )
                    fastForwardStopped = _lastNonFastForwardedSecondsValue;
            }
        }

        // Started and paused parameters
        ParameterDocEventBool started;
        ParameterDocEventBool paused;

        public bool IsStarted { get { return started.paramValue; } }
        public bool IsPaused { get { return paused.paramValue; } }
        public bool CanStart { get { return !IsStarted; } }
        public bool CanPause { get { return !IsPaused && IsStarted; } }
        public bool CanStartOrResume { get { return CanStart || CanResume; } } 
        public bool CanResume { get { return IsPaused && IsStarted; } }

        void EnableProgressDialog( string title, bool enable )
        {
            // Marshals the dialog call onto the application dispatcher thread; Invoke blocks the
            // caller until it completes.
            Application.Current.Dispatcher.Invoke( (Action)(() =>
            {
                if( enable )
                    StartupLib.ShowInProgress( title );
                else
                    StartupLib.CloseInProgress();
            } ) );
        }

        void StartPauseChanged()
        {
            if( paused == null )
                return;
            NotifyPropertyChanged( () => CanFastForward );
            NotifyPropertyChanged( () => CanStart );
            NotifyPropertyChanged( () => CanPause );
            NotifyPropertyChanged( () => CanResume );
            NotifyPropertyChanged( () => CanStartOrResume );
            NotifyPropertyChanged( () => IsStarted );
            NotifyPropertyChanged( () => IsPaused );

            // Pausing always closes the dialog. When started with a fast-forward amount above the
            // current seconds, a target is set only if none is pending, so seconds 0 and fast
            // forward 60 give a target of 60; the title depends on whether EFM generation is
            // running.
            if( paused.paramValue )
                EnableProgressDialog( null, false );
            else if( started.paramValue && fastForward.paramValue > seconds.paramValue )
            {
                if( fastForwardStopped == 0 )
                    fastForwardStopped = seconds.paramValue + fastForward.paramValue;
                if( SessionManager.@get().IsGeneratingEFM)
                    EnableProgressDialog( Properties.Resources.FastForward_EFM, true );
                else
                    EnableProgressDialog( Properties.Resources.FastForward_Normal, true );
            }
        }

        #region Menu Commands

        public ICommand ShowTimerWindowCommand { get { return _showTimerWindowCommand; } }
        /// <summary>
        /// A single command instance is kept in the field and returned on each access; it only
        /// publishes the timer-window event on the hub.
        /// </summary>
        ICommand _showTimerWindowCommand = new RelayCommand(o =>
        {
            Messenger.Publish<EventEnum>( EventEnum.TimerWindow );
        });

        #endregion
    }
}
