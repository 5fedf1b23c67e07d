/*
 * Holds the instructor computer's display state as properties that a bound view reads through
 * INotifyPropertyChanged. Each setter stores its value and then calls NotifyPropertyChanged with
 * the property's name, so bindings refresh. Setters raise the event even when the new value equals
 * the old one, and none of them validate or clamp input. Until a caller sets real values, fields
 * hold placeholder text or fixed defaults.
 */
using System.ComponentModel;
using FensaRel.Resource;

namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// State of the instructor's own computer: name, addresses, battery, connection mode and
    /// lost-connection flags.
    /// </summary>
    public class LocalPCStatus_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Offline is one of the four modes, so an offline computer is described by this value
        /// rather than by a separate flag.
        /// </summary>
        public enum ConnectionModes
        {
            Ethernet,
            Wlan_AP,
            Wlan_Client,
            Offline
        }

        /// <summary>
        /// The angle-bracket text is what the view shows until a real computer name is assigned.
        /// </summary>
        private string nameComputer = "<PC name>";
        public string NameComputer
        {
            set
            {
                nameComputer = value;
                // The string must match the property name exactly, because bindings look
                // properties up by name; a mismatch leaves the view stale and raises no error.
                NotifyPropertyChanged("NameComputer");
            }
            get { return nameComputer; }
        }

        /// <summary>
        /// Both IP setters notify both names, so bindings to either one refresh when either
        /// changes.
        /// </summary>
        private string ipComputerText = "<ip> ";
        public string IpComputerText
        {
            set
            {
                ipComputerText = value;
                NotifyPropertyChanged("IpComputerText");
                NotifyPropertyChanged("IpComputerAll");
            }
            get { return ipComputerText; }
        }

        private string ipComputerAll = "<ip> ";
        public string IpComputerAll
        {
            set
            {
                ipComputerAll = value;
                NotifyPropertyChanged("IpComputerText");
                NotifyPropertyChanged("IpComputerAll");
            }
            get { return ipComputerAll; }
        }

        // Internal "boolean" flag.
        bool hasBattery = false;
        /// <summary>
        /// Starts false, so the view treats the computer as having no battery until this is set.
        /// </summary>
        public bool HasBattery
        {
            get
            {
                return hasBattery;
            }
            set
            {
                hasBattery = value;
                NotifyPropertyChanged("HasBattery");
            }
        }

        /// <summary>
        /// Starts at 100 so the battery reads full until a real level is set.
        /// </summary>
        private int localPcBatteryLevel = 100;
        /// <summary>
        /// The setter does not limit the value, so anything outside 0 to 100 reaches bound views
        /// unchanged.
        /// </summary>
        public int LocalPcBatteryLevel
        {
            get
            {
                return localPcBatteryLevel;
            }
            set
            {
                localPcBatteryLevel = value;
                NotifyPropertyChanged("LocalPcBatteryLevel");
            }
        }

        private bool localPcBatteryCharging = false;
        /// <summary>
        /// This is kept separately from the level, so a view can show charging at any level,
        /// including the starting 100.
        /// </summary>
        public bool LocalPcBatteryCharging
        {
            get
            {
                return localPcBatteryCharging;
            }
            set
            {
                localPcBatteryCharging = value;
                NotifyPropertyChanged("LocalPcBatteryCharging");
            }
        }

        /// <summary>
        /// With no initializer, this starts at Ethernet, the enum member with value 0, not at
        /// Offline.
        /// </summary>
        private ConnectionModes connectionMode;
        public ConnectionModes ConnectionMode
        {
            get
            {
                return connectionMode;
            }
            set
            {
                connectionMode = value;
                NotifyPropertyChanged("ConnectionMode");
            }
        }

        /// <summary>
        /// Starts at 75 until a measured strength is set.
        /// </summary>
        private int wlanStrength = 75; //Default value
        /// <summary>
        /// As with the battery level, the setter accepts any int without limiting it.
        /// </summary>
        public int WlanStrength
        {
            get
            {
                return wlanStrength;
            }
            set
            {
                wlanStrength = value;
                NotifyPropertyChanged("WlanStrength");
            }
        }

        /// <summary>
        /// This and the five flags after it are independent and each starts false; setting one
        /// never changes another, so a caller must clear each one separately.
        /// </summary>
        private bool connectionLostLinkboxSimulator = false;
        public bool ConnectionLostLinkboxSimulator
        {
            get
            {
                return connectionLostLinkboxSimulator;
            }
            set
            {
                connectionLostLinkboxSimulator = value;
                NotifyPropertyChanged("ConnectionLostLinkboxSimulator");
            }
        }

        private bool connectionLostPcSimEngine = false;
        public bool ConnectionLostPcSimEngine
        {
            get
            {
                return connectionLostPcSimEngine;
            }
            set
            {
                connectionLostPcSimEngine = value;
                NotifyPropertyChanged("ConnectionLostPcSimEngine");
            }
        }

        private bool connectionLostSimEngineCtg = false;
        public bool ConnectionLostSimEngineCtg
        {
            get
            {
                return connectionLostSimEngineCtg;
            }
            set
            {
                connectionLostSimEngineCtg = value;
                NotifyPropertyChanged("ConnectionLostSimEngineCtg");
            }
        }

        private bool connectionLostSimEngineLinkbox = false;
        public bool ConnectionLostSimEngineLinkbox
        {
            get
            {
                return connectionLostSimEngineLinkbox;
            }
            set
            {
                connectionLostSimEngineLinkbox = value;
                NotifyPropertyChanged("ConnectionLostSimEngineLinkbox");
            }
        }

        private bool connectionLostSimEnginePm = false;
        public bool ConnectionLostSimEnginePm
        {
            get
            {
                return connectionLostSimEnginePm;
            }
            set
            {
                connectionLostSimEnginePm = value;
                NotifyPropertyChanged("ConnectionLostSimEnginePm");
            }
        }

        private bool connectionLostSimEngineSimView = false;
        public bool ConnectionLostSimEngineSimView
        {
            get
            {
                return connectionLostSimEngineSimView;
            }
            set
            {
                connectionLostSimEngineSimView = value;
                NotifyPropertyChanged("ConnectionLostSimEngineSimView");
            }
        }

        /// <summary>
        /// Views subscribe here through data binding; the handler receives only the property name,
        /// and listeners read the new value back through the getter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, so a setter called before any binding exists
            // just stores its value.
            if (PropertyChanged != null)
            {
                // The view model itself is the sender, and a listener reads the changed value back
                // through the getter named in the arguments.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
