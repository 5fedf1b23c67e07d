/*
 * Holds the bindable state of a connection-status display: visibility flags, tooltips, one
 * ConnectionStatuses value per link and Wi-Fi readings, with each setter raising PropertyChanged
 * by name. A System.Timers.Timer started in the constructor polls for the connected wireless
 * network every three seconds. It stops itself during each poll and then writes the connection
 * flag and signal strength. The Wi-Fi tooltip getter looks up the connected network on each read
 * and schedules its own refresh. NeedAttention carries the flags set by setNeedAttention or
 * clearNeedAttention, and Dispose ends polling.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using FensaRel.Resource;
using Timer = System.Timers.Timer;

namespace FensaRel.Manikin_PC_Status
{
    public class ConnectionStatus_ViewModel : INotifyPropertyChanged, INeedAttentionInterface
    {
        /// <summary>
        /// Set to null by Dispose, which is why the elapsed handler reaches it through
        /// null-conditional calls.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Read from the localized resources once, when the instance is created.
        /// </summary>
        private string youText = Properties.Resources.YouText;
        public string YouText
        {
            set
            {
                youText = value;
                NotifyPropertyChanged("YouText");
            }
            get => youText;
        }

        /// <summary>
        /// All six Show flags start true, so every element is shown until a caller turns it off.
        /// </summary>
        private bool showPM = true;
        public bool ShowPM
        {
            set
            {
                showPM = value;
                NotifyPropertyChanged("ShowPM");
            }
            get => showPM;
        }

        private bool showCTG = true;
        public bool ShowCTG
        {
            set
            {
                showCTG = value;
                NotifyPropertyChanged("ShowCTG");
            }
            get => showCTG;
        }

        private bool showLinkBox = true;
        public bool ShowLinkBox
        {
            set
            {
                showLinkBox = value;
                NotifyPropertyChanged("ShowLinkBox");
            }
            get => showLinkBox;
        }

        private bool showSimView = true;
        public bool ShowSimView
        {
            set
            {
                showSimView = value;
                NotifyPropertyChanged("ShowSimView");
            }
            get => showSimView;
        }

        private bool showSDK = true;
        public bool ShowSDK
        {
            set
            {
                showSDK = value;
                NotifyPropertyChanged("ShowSDK");
            }
            get => showSDK;
        }

        private bool showManikin = true;
        public bool ShowManikin
        {
            set
            {
                showManikin = value;
                NotifyPropertyChanged("ShowManikin");
            }
            get => showManikin;
        }

        /// <summary>
        /// Both 3G mode flags start false and are separate fields; setting one leaves the other
        /// unchanged.
        /// </summary>
        private bool simMan3GMode = false;
        public bool SimMan3GMode
        {
            set
            {
                simMan3GMode = value;
                NotifyPropertyChanged("SimMan3GMode");
            }
            get => simMan3GMode;
        }

        private bool realSimMan3GMode = false;
        public bool RealSimMan3GMode
        {
            set
            {
                realSimMan3GMode = value;
                NotifyPropertyChanged("RealSimMan3GMode");
            }
            get => realSimMan3GMode;
        }


        /// <summary>
        /// Local and remote start true together, and setting one does not change the other.
        /// </summary>
        private bool isLocalSimEngine = true;
        public bool IsLocalSimEngine
        {
            set
            {
                isLocalSimEngine = value;
                NotifyPropertyChanged("IsLocalSimEngine");
            }
            get => isLocalSimEngine;
        }

        private bool isRemoteSimEngine = true;
        public bool IsRemoteSimEngine
        {
            set
            {
                isRemoteSimEngine = value;
                NotifyPropertyChanged("IsRemoteSimEngine");
            }
            get => isRemoteSimEngine;
        }

        /// <summary>
        /// Every tooltip starts as an empty string; each setter just stores the text and raises
        /// PropertyChanged with its own name.
        /// </summary>
        private string simEngineTooltip = "";
        public string SimEngineTooltip
        {
            set
            {
                simEngineTooltip = value;
                NotifyPropertyChanged("SimEngineTooltip");
            }
            get => simEngineTooltip;
        }

        private string pmTooltip = "";
        public string PMTooltip
        {
            set
            {
                pmTooltip = value;
                NotifyPropertyChanged("PMTooltip");
            }
            get => pmTooltip;
        }

        private string ctgTooltip = "";
        public string CTGTooltip
        {
            set
            {
                ctgTooltip = value;
                NotifyPropertyChanged("CTGTooltip");
            }
            get => ctgTooltip;
        }

        private string sdkTooltip = "";
        public string SDKTooltip
        {
            set
            {
                sdkTooltip = value;
                NotifyPropertyChanged("SDKTooltip");
            }
            get => sdkTooltip;
        }

        private string linkboxTooltip = "";
        public string LinkboxTooltip
        {
            set
            {
                linkboxTooltip = value;
                NotifyPropertyChanged("LinkboxTooltip");
            }
            get => linkboxTooltip;
        }

        private string manikinTooltip = "";
        public string ManikinTooltip
        {
            set
            {
                manikinTooltip = value;
                NotifyPropertyChanged("ManikinTooltip");
            }
            get => manikinTooltip;
        }

        private string sessionViewerTooltip = "";
        public string SessionViewerTooltip
        {
            set
            {
                sessionViewerTooltip = value;
                NotifyPropertyChanged("SessionViewerTooltip");
            }
            get => sessionViewerTooltip;
        }

        private string unknownStatusTooltip = "";
        public string UnknownStatusTooltip
        {
            set
            {
                unknownStatusTooltip = value;
                NotifyPropertyChanged("UnknownStatusTooltip");
            }
            get => unknownStatusTooltip;
        }

        /// <summary>
        /// The member names give the "Ok", "Broken" and "Unknown" strings that the converters
        /// compare after calling ToString on bound values.
        /// </summary>
        public enum ConnectionStatuses
        {
            Ok,
            Broken,
            Unknown
        }

        public string WifiSignalToolTip
        {
            get
            {
                // The task is started but not awaited. Two seconds later it raises PropertyChanged
                // for this property, the binding reads it again, and while bound the tooltip
                // refreshes about every two seconds with a WLAN query on each read.
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    NotifyPropertyChanged("WifiSignalToolTip");
                }).ConfigureAwait(false);
                return GetCurrentNetworkDetails();
            }
        }

        /// <summary>
        /// Each link status starts as Ok, the enum's zero value, until it is set.
        /// </summary>
        private ConnectionStatuses connPcSimEngine;
        public ConnectionStatuses ConnPcSimEngine
        {
            set
            {
                connPcSimEngine = value;
                NotifyPropertyChanged("ConnPcSimEngine");
            }
            get { return connPcSimEngine; }
        }

        private ConnectionStatuses connSimEnginePm;
        public ConnectionStatuses ConnSimEnginePm
        {
            set
            {
                connSimEnginePm = value;
                NotifyPropertyChanged("ConnSimEnginePm");
            }
            get { return connSimEnginePm; }
        }

        private ConnectionStatuses connSimEngineCtg;
        public ConnectionStatuses ConnSimEngineCtg
        {
            set
            {
                connSimEngineCtg = value;
                NotifyPropertyChanged("ConnSimEngineCtg");
            }
            get { return connSimEngineCtg; }
        }

        private ConnectionStatuses connSimEngineLinkBox;
        public ConnectionStatuses ConnSimEngineLinkBox
        {
            set
            {
                connSimEngineLinkBox = value;
                NotifyPropertyChanged("ConnSimEngineLinkBox");
            }
            get { return connSimEngineLinkBox; }
        }

        private ConnectionStatuses connSimEngineSimView;
        public ConnectionStatuses ConnSimEngineSimView
        {
            set
            {
                connSimEngineSimView = value;
                NotifyPropertyChanged("ConnSimEngineSimView");
            }
            get { return connSimEngineSimView; }
        }

        private ConnectionStatuses connSimEngineSdk;
        public ConnectionStatuses ConnSimEngineSdk
        {
            set
            {
                connSimEngineSdk = value;
                NotifyPropertyChanged("ConnSimEngineSdk");
            }
            get { return connSimEngineSdk; }
        }

        private ConnectionStatuses connLinkBoxManikin;
        public ConnectionStatuses ConnLinkBoxManikin
        {
            set
            {
                connLinkBoxManikin = value;
                NotifyPropertyChanged("ConnLinkBoxManikin");
            }
            get { return connLinkBoxManikin; }
        }

        public event NeedAttentionHandler NeedAttention;

        private bool _isWifiConnected;
        public bool IsWifiConnected
        {
            get => _isWifiConnected;
            set
            {
                _isWifiConnected = value;
                NotifyPropertyChanged("IsWifiConnected");
            }
        }

        private int _signalStrengthPercent;
        public int SignalStrengthPercent
        {
            get => _signalStrengthPercent;
            set
            {
                _signalStrengthPercent = value;
                NotifyPropertyChanged("SignalStrengthPercent");
            }
        }

        /// <summary>
        /// Computed from the signal reading by the timer, or int.MaxValue when no connected network
        /// is found.
        /// </summary>
        private int _signalStrengthStep;
        public int SignalStrengthStep
        {
            get => _signalStrengthStep;
            set
            {
                _signalStrengthStep = value;
                NotifyPropertyChanged("SignalStrengthStep");
            }
        }

        public ConnectionStatus_ViewModel()
        {
            // The interval is 3000 ms. The Elapsed handler runs on a thread-pool thread, so the
            // properties it sets raise PropertyChanged off the UI thread.
            _timer = new Timer();
            _timer.Interval = 3000;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps a slow WLAN query from overlapping the next tick; the Start
                // below resumes the three-second cycle.
                _timer?.Stop();

                var wifi = GetCurrentNetwork();
                if (wifi == null)
                {
                    // No connected network: only the step and the connected flag change, and
                    // SignalStrengthPercent keeps its previous value.
                    SignalStrengthStep = int.MaxValue;
                    IsWifiConnected = false;
                }
                else
                {
                    IsWifiConnected = wifi.IsConnected;
                    var signalStrength = wifi.GetSignalStrength();
                    // For readings from 0 to 100, 0-9 gives 0, 10-34 gives 1, 35-59 gives 2, 60-84
                    // gives 3 and 85-100 gives 4; e.g. 72 gives (72+15)/25 = 87/25 = 3 in integer
                    // division.
                    SignalStrengthStep = (signalStrength + 15) / 25;
                    SignalStrengthPercent = signalStrength;
                }

                _timer?.Start();
            }
            catch (Exception ex)
            {
                ElteNoPublic.Tools.Log.Warning($"Timer exception: {ex}");
            }
        }

        /// <summary>
        /// Returns the first available network whose IsConnected is true. It returns null when none
        /// is connected or the query throws, and the exception is logged at Info level. The using
        /// block disposes the list on every path, including the early return.
        /// </summary>
        private ElteNoPublic.Wlan.IWlanNetwork GetCurrentNetwork()
        {
            var wlanNetworkStatus = default(ElteNoPublic.Wlan.WlanNetworkStatusFlags);
            using (var wlanNetworkList = ElteNoPublic.Wlan.WlanFactory.CreateWlanNetworkList())
            {
                try
                {
                    var networkList = wlanNetworkList.GetAvailableNetworks(ref wlanNetworkStatus);
                    foreach (var network in networkList)
                    {
                        if (network.IsConnected)
                        {
                            return network;
                        }
                    }
                }
                catch (Exception e)
                {
                    ElteNoPublic.Tools.Log.Info("Error iterating interfaces: " + e);
                }

                return null;
            }
        }

        /// <summary>
        /// A tick already running after this sees the null field and does not restart the timer.
        /// </summary>
        public void Dispose()
        {
            _timer.Stop();
            _timer = null;
        }

        /// <summary>
        /// Builds fresh args with SetPropertyEvenIfSelected false and does nothing when no handler
        /// is subscribed.
        /// </summary>
        public void setNeedAttention()
        {
            NeedAttentionArgs e = new NeedAttentionArgs();
            e.SetPropertyEvenIfSelected = false;
            this.NeedAttention?.Invoke(this, e);
        }

        /// <summary>
        /// Uses its own args instance with ClearAttention set, separate from the one built by
        /// setNeedAttention.
        /// </summary>
        public void clearNeedAttention()
        {
            NeedAttentionArgs e = new NeedAttentionArgs();
            e.ClearAttention = true;
            this.NeedAttention?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on whichever thread set the property, including the timer thread and the
        /// tooltip's refresh task.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Joins the network's info lines with the platform newline, or returns "N/A" when no
        /// connected network is found.
        /// </summary>
        private string GetCurrentNetworkDetails()
        {
            var network = GetCurrentNetwork();
            if (network == null)
            {
                return "N/A";
            }

            return string.Join(Environment.NewLine, network.GetInfo());
        }
    }
}
