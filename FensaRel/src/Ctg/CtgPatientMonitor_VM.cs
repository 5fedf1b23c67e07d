/*
 * Backs the fetal monitor panel: it owns a CtgReceiver that streams trace buffers into the
 * CtgGraph_VM display, and a CtgHeartBeatPlayer whose audible beat follows the probe, mute and
 * volume state. External control reads and writes string-keyed values through GetUnified and
 * SetUnified. Changes made there, and changes made by the bound volume and click commands, are
 * echoed back through UnifiedChanged. A server-mirrored active-profile parameter reloads the
 * static alarm band levels on Grid_VM. A periodic caller drives Tick, which advances the graph and
 * the sound only while the probe is connected. PrepareToClose must be the last call, since it
 * disposes and nulls the receiver.
 */
using CtgStreaming;
using ElteNoPublic.Tools;
using ObsaVex;
using NetClientLib;
using NetParamLibCS;
using System;
using System.Windows.Input;

namespace FensaRel.Ctg
{
    public class CtgPatientMonitor_VM : PropertyChangedBase
    {
        /// <summary>
        /// Receiver for the streamed trace, created with the server address from NetClientManager.
        /// PrepareToClose sets it to null, after which Reset and the multicast setters can no
        /// longer be used.
        /// </summary>
        CtgReceiver data = null;

        /// <summary>
        /// Beat sound. Its Play flag is recomputed by the Mute, Volume and ProbeConnected setters
        /// with one rule: play only when unmuted, connected and with volume above zero.
        /// </summary>
        private CtgHeartBeatPlayer monitorSound = null;

        /// <summary>
        /// Mirror of the server's active profile id; a non-empty value makes OnProfileChanged
        /// reload the alarm levels.
        /// </summary>
        private ParameterDocValue<string> mActiveProfileDoc;

        private bool _probeConnected = false;
        public CtgPatientMonitor_VM()
        {
            data = new CtgReceiver(NetClientManager.sGet().getServerAddress());
            data.BuffersUpdated += OnBuffersUpdated;

            monitorSound = new CtgHeartBeatPlayer();
            // Starting rate, used until a FHR.Rate value arrives through SetUnified.
            monitorSound.HeartRate = 140;
            
            ParameterMaker pm = ParameterMaker.sGet();
            // The cast expects the factory to return a string document parameter for
            // PT_doc_string; a null result skips the listener, leaving Grid_VM's static levels
            // untouched.
            mActiveProfileDoc = (ParameterDocValue<string>)
                pm.createServerMirrorParameter(
                    SessionManager.GetApplicationParameterListName("CL"), "SAPS_activeProfileId",
                    ParameterType.PT_doc_string,
                    SendBehavior.ALWAYS_SEND);
            if (mActiveProfileDoc != null)
            {
                mActiveProfileDoc.AddValueListener(OnProfileChanged);
                // Called once directly so that a profile already active at construction applies
                // its levels without waiting for a change event.
                OnProfileChanged(null, null);
            }
        }

        private void OnBuffersUpdated()
        {
            // Hands the receiver to the graph view model each time the receiver reports new buffer
            // contents.
            CtgDisplay.CtgData = data;
        }

        public void PrepareToClose()
        {
            monitorSound.Dispose();
            // The handler is removed before disposal so the receiver no longer calls back into
            // this view model afterwards.
            data.BuffersUpdated -= OnBuffersUpdated;
            data.Dispose();
            data = null;
        }

        /// <summary>
        /// Raised with the unified id of a value changed here, so the control side can read it back
        /// with GetUnified.
        /// </summary>
        public event Action<String> UnifiedChanged;

        private void NotifyUnifiedChanged(string unifiedId)
        {
            if (UnifiedChanged != null)
                UnifiedChanged(unifiedId);
        }

        private int _volume = 5;
        private int lastTimeStamp = 0;

        /// <summary>
        /// Zeroes the timestamp so the next Tick compares against 0, then empties both the receiver
        /// buffers and the graph.
        /// </summary>
        public void Reset()
        {
            lastTimeStamp = 0;
            data.Reset();
            _ctgDisplay.Reset(0);
        }


        public bool ProbeConnected
        {
            get { return _probeConnected; }
            set
            {
                // Play is recomputed before the equality check, so assigning an unchanged value
                // still brings the sound back in line with the current mute and volume.
                monitorSound.Play = !_mute && value && _volume > 0;
                
                if (_probeConnected == value)
                    return;
                _probeConnected = value;

                // Each connect starts from emptied receiver buffers, so the trace begins afresh.
                if (value)
                    data.Reset();
     
                NotifyPropertyChanged("ProbeConnected");
            }
        }

        private bool _showVolume = false;
        public bool ShowVolume
        {
            get { return _showVolume; }
            set
            {
                if (_showVolume == value)
                    return;
                _showVolume = value;

                NotifyPropertyChanged("ShowVolume");
            }
        }


        private bool _mute = false;
        public bool Mute
        {
            get { return _mute; }
            set
            {
                // Muting stops the sound outright; unmuting restores it only when the probe is
                // connected and the volume is above zero.
                _mute = value;
                if (_mute)
                    monitorSound.Play = false;
                else
                    monitorSound.Play = ProbeConnected && _volume > 0;
            }
        }

        private bool _paused = false;
        public bool Paused
        {
            get { return _paused; }
            set
            {
                if (_paused == value)
                    return;
                _paused = value;
                NotifyPropertyChanged("Paused");
            }
        }

        private bool _debrief = false;
        public bool Debrief
        {
            get { return _debrief; }
            set
            {
                if (_debrief == value)
                    return;
                _debrief = value;
                NotifyPropertyChanged("Debrief");
            }
        }



        public int Volume
        {
            get { return _volume; }
            set
            {
                if (_volume == value)
                    return;

                // Values outside 0 to 9 are ignored without notification. A value of 0 is accepted
                // and silences the sound through the Play rule below.
                if (value > 9 || value < 0)
                    return;

                _volume = value;

                // Mute is checked here, so changing the volume while muted keeps the sound off.
                monitorSound.Play = !_mute && ProbeConnected && _volume > 0;
                monitorSound.Volume = _volume;

                NotifyPropertyChanged("Volume");
            }
        }

        /// <summary>
        /// Graph for the trace; Reset, Tick, DisplayRegion and ToggleRegion all delegate to it.
        /// </summary>
        private CtgGraph_VM _ctgDisplay = new CtgGraph_VM();
        public CtgGraph_VM CtgDisplay 
        {
            get
            {
                return _ctgDisplay;
            }
        }

        /// <summary>
        /// MulticastIP property
        /// </summary>
        public string MulticastIP { set { data.MulticastIP = value; } }
        /// <summary>
        /// MulticastPort property
        /// </summary>
        public int MulticastPort { set { data.MulticastPort = value; } }

        /// <summary>
        /// DisplayRegion
        /// </summary>
        public CtgDisplayRegion DisplayRegion
        {
            get { return _ctgDisplay.DisplayRegion; }
            set
            {
                if (_ctgDisplay.DisplayRegion == value)
                    return;
                _ctgDisplay.DisplayRegion = value;
                // RegionText is notified as well, so bindings that depend on the region refresh
                // along with DisplayRegion.
                NotifyPropertyChanged("RegionText");
                NotifyPropertyChanged("DisplayRegion");
            }
        }

        public void ToggleRegion()
        {
            _ctgDisplay.ToggleRegion();
        }
        protected void OnProfileChanged(object sender, System.EventArgs args)
        {
            // Levels are read from the client parameter store only when a profile id is set. They
            // go into Grid_VM's static fields, which every grid shares, and take effect when a
            // grid next receives its Setup.
            if (mActiveProfileDoc.paramValue.Length > 0)
            {
                Grid_VM.UpperRedLevel = NetClientManager.sGet().easyGetInt("fetalMonitorUpperRedLevel", "");
                Grid_VM.UpperYellowLevel = NetClientManager.sGet().easyGetInt("fetalMonitorUpperYellowLevel", "");
                Grid_VM.LowerYellowLevel = NetClientManager.sGet().easyGetInt("fetalMonitorLowerYellowLevel", "");
                Grid_VM.LowerRedLevel = NetClientManager.sGet().easyGetInt("fetalMonitorLowerRedLevel", "");
            }
        }

        private bool _showFhrNumeric = true;

        public bool ShowFhrNumeric 
        {
            get { return _showFhrNumeric; }
            set
            {
                _showFhrNumeric = value;
                NotifyPropertyChanged(() => ShowFhrNumeric);
            }
        }

        private int _fhr = 0;

        public int CurrentFHR
        {
            get { return _fhr; }
            set
            {
                _fhr = value;
                NotifyPropertyChanged(() => CurrentFHR);
            }
        }

        /// <summary>
        /// Returns the current value as text for the ids it knows; DrawDelay and unknown ids yield
        /// an empty string. Booleans come out as True or False, which bool.Parse in SetUnified
        /// reads back.
        /// </summary>
        public string GetUnified(string unifiedId)
        {
            string value = "";

            switch (unifiedId)
            {
                case "Zalrevel.Control.CTG.ProbeConnected":
                    value = ProbeConnected.ToString();
                    break;
                case "Zalrevel.Control.CTG.Monitor.Volume":
                    value = Volume.ToString();
                    break;
                case "Zalrevel.Control.CTG.DrawDelay":
                    break;
            }

            return value;
        }

        /// <summary>
        /// Applies an externally supplied value by id. Int32.Parse and bool.Parse throw on
        /// malformed text before the value is stored or reported. Apart from a repeated
        /// ProbeConnected value, every call ends by raising UnifiedChanged, including a call with
        /// an unknown id.
        /// </summary>
        public void SetUnified(string unifiedId, string value)
        {
            switch (unifiedId)
            {
                case "Zalrevel.Control.CTG.FHR.Baseline":
                    monitorSound.TargetHeartRate = Int32.Parse(value);
                    break;
                case "Zalrevel.Control.CTG.FHR.Rate":
                    // One rate value drives both the beat sound and the displayed numeric.
                    monitorSound.HeartRate = Int32.Parse(value);
                    CurrentFHR = Int32.Parse(value);
                    break;
                case "Zalrevel.Control.CTG.StreamIP":
                    MulticastIP = value;
                    break;
                case "Zalrevel.Control.CTG.StreamPort":
                    MulticastPort = Int32.Parse(value);
                    break;
                case "Zalrevel.Control.CTG.ProbeConnected":
                    bool probeConnected = bool.Parse(value);

                    // A repeated value returns here, so no UnifiedChanged is raised for it.
                    if (probeConnected == ProbeConnected)
                        return;

                    ProbeConnected = probeConnected;



                    break;
                case "Zalrevel.Control.CTG.Monitor.Volume":
                    Volume = Int32.Parse(value);
                    break;
                case "Zalrevel.Control.CTG.Region":
                    // Any text other than NonUS or CH selects the US region.
                    if (value == "NonUS")
                        DisplayRegion = CtgDisplayRegion.NonUS;
                    else if (value == "CH")
                        DisplayRegion = CtgDisplayRegion.CH;
                    else
                        DisplayRegion = CtgDisplayRegion.US;
                    break;
            }
            NotifyUnifiedChanged(unifiedId);
        }

        /// <summary>
        /// The graph is advanced at most once per 1000 timestamp units, while the sound gets every
        /// call. Example: with lastTimeStamp 5000, a call at 5800 only ticks the sound. A call at
        /// 6001 also redraws and stores 6001. A later call at 200 redraws at once because the
        /// difference is negative.
        /// </summary>
        public void Tick(int timestamp)
        {
            if (ProbeConnected)
            {
                if (timestamp - lastTimeStamp > 1000 ||
                    timestamp - lastTimeStamp < 0)  // should one occur, it is a new batch - handle immediately
                {
                    _ctgDisplay.Tick(timestamp);
                    lastTimeStamp = timestamp;
                }

                monitorSound.Tick(timestamp);
            }
        }

        /// <summary>
        /// A click toggles the volume panel while the probe is connected and connects the probe
        /// otherwise. Any exception thrown along the way is caught and dropped.
        /// </summary>
        private void ClickExecute()
        {
            try
            {
                if (_probeConnected)
                    ShowVolume = !ShowVolume;
                else
                {
                    // This goes through the property, which resets the buffers, updates the sound
                    // and sends the property notification. The unified change is reported as well.
                    ProbeConnected = true;
                    NotifyUnifiedChanged("Zalrevel.Control.CTG.ProbeConnected");
                }
            }
            catch (Exception)
            {
            }
        }

        public ICommand ClickCommand
        {
            get
            {
                // A new RelayCommand wrapping ClickExecute is created on each read of the
                // property.
                return new RelayCommand(o => ClickExecute());
            }
        }

        /// <summary>
        /// CanIncreaseVolume
        /// </summary>
        /// <returns>Volume is less than 9 </returns>
        private bool CanIncreaseVolume()
        {
            // At Volume 9 the increase command is disabled, matching the setter's upper bound.
            return Volume < 9;
        }

        /// <summary>
        /// IncreaseVolumeExecute
        /// </summary>
        private void IncreaseVolumeExecute()
        {
            // The change goes through the property, then is reported through UnifiedChanged so the
            // control side sees it.
            Volume++;
            NotifyUnifiedChanged("Zalrevel.Control.CTG.Monitor.Volume");

        }

        /// <summary>
        /// IncreaseVolume Command to bind to
        /// </summary>
        public ICommand IncreaseVolumeCommand
        {
            get
            {
                return new RelayCommand(o => IncreaseVolumeExecute(), o => CanIncreaseVolume());
            }
        }

        /// <summary>
        /// CanDecreaseVolume
        /// </summary>
        /// <returns>Volume is greater than 1</returns>
        private bool CanDecreaseVolume()
        {
            // The decrease command stops at 1, so it never reaches 0; only SetUnified can set a
            // volume of 0 and silence the sound that way.
            return Volume > 1;
        }

        /// <summary>
        /// DecreaseVolumeExecute
        /// </summary>
        private void DecreaseVolumeExecute()
        {
            Volume--;
            NotifyUnifiedChanged("Zalrevel.Control.CTG.Monitor.Volume");
        }

        /// <summary>
        /// DecreaseVolume Command to bind to
        /// </summary>
        public ICommand DecreaseVolumeCommand
        {
            get { return new RelayCommand(o => DecreaseVolumeExecute(), o => CanDecreaseVolume()); }
        }


    }
}
