/*
 * Holds the status pane's values as bindable properties. Each setter goes through Set, which
 * stores the value and raises PropertyChanged with the property's name only when it differs from
 * the stored one, so writing the same battery level twice updates the view once.
 * UpdateSimulatorInformation raises the identity and connection names again without comparing, for
 * a refresh after the manager has written them. setNeedAttention is the only place that raises
 * NeedAttention, apart from any property change.
 */
using System;
using System.ComponentModel;

namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// The simulator's status as the manikin status pane shows it: how it is connected, its state, address and
    /// name, battery, WLAN strength, blood tank and drain, RFID tags in range, and which links are lost.
    /// Manikin_PC_StatusManager fills it from the simulator's parameters; every change is raised to the view.
    /// </summary>
    public class ManikinStatus_ViewModel : INotifyPropertyChanged, INeedAttentionInterface
    {
        /// <summary>How the PC reaches the simulator.</summary>
        public enum ConnectionModes
        {
            /// <summary>
            /// The starting mode of a new instance (see connectionMode), kept until the manager
            /// writes another.
            /// </summary>
            None,
            Ethernet,
            Wlan_Client,
            M11_WLAN,
            M11_AP_WLAN,
        }

        /// <summary>What the simulator is doing, as far as the PC can tell.</summary>
        public enum SimulatorStates
        {
            Virtual,
            /// <summary>
            /// The starting state of a new instance, so the pane shows the simulator as not
            /// connected until told otherwise.
            /// </summary>
            Disconnected,
            Sleeping,
            Normal,
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from setNeedAttention; property changes never raise it.
        /// </summary>
        public event NeedAttentionHandler NeedAttention;

        private ConnectionModes connectionMode = ConnectionModes.None;
        private SimulatorStates simulatorState = SimulatorStates.Disconnected;
        /// <summary>
        /// Text fields start as empty strings, so Set's first write of "" raises nothing.
        /// </summary>
        private string simulatorIp = "";
        private string simulatorName = "";
        private string simulatorSerial = "";
        private string simulatorType = "";
        private string simulatorIpText = "";
        private string simulatorIpTooltip = "";
        private int simulatorBatteryLevel;
        private bool simulatorBatteryCharging;
        private bool showSimulatorBattery;
        private bool hasSimNewBNoFuelGauge;
        private int simJuniorBatteryLevel;
        private int wlanStrength;
        private bool bloodTankEnabled;
        /// <summary>
        /// Unlike the text fields above, this one starts null, so a first write of "" counts as a
        /// change and is raised.
        /// </summary>
        private string bloodTankImageSource;
        private bool bloodDrainEnabled;
        private int bloodDrainLevel;
        private bool showRfidInRange;
        private string rfIdInRangeText = "";
        /// <summary>
        /// There is one flag per link; each is set on its own and all start false, so no link shows
        /// as lost before the manager reports one.
        /// </summary>
        private bool connectionLostPcSimEngine;
        private bool connectionLostSimEnginePm;
        private bool connectionLostSimEngineCtg;
        private bool connectionLostSimEngineSimView;
        private bool connectionLostSimEngineLinkbox;
        private bool connectionLostLinkboxSimulator;

        /// <summary>
        /// Every property below follows this pattern: the getter returns the field and the setter
        /// hands field, value and name to Set, which decides whether the view hears of it.
        /// </summary>
        public ConnectionModes ConnectionMode { get => connectionMode; set => Set(ref connectionMode, value, nameof(ConnectionMode)); }
        public SimulatorStates SimulatorState { get => simulatorState; set => Set(ref simulatorState, value, nameof(SimulatorState)); }
        public string SimulatorIp { get => simulatorIp; set => Set(ref simulatorIp, value, nameof(SimulatorIp)); }
        public string SimulatorName { get => simulatorName; set => Set(ref simulatorName, value, nameof(SimulatorName)); }
        public string SimulatorSerial { get => simulatorSerial; set => Set(ref simulatorSerial, value, nameof(SimulatorSerial)); }
        public string SimulatorType { get => simulatorType; set => Set(ref simulatorType, value, nameof(SimulatorType)); }
        public string SimulatorIpText { get => simulatorIpText; set => Set(ref simulatorIpText, value, nameof(SimulatorIpText)); }
        public string SimulatorIpTooltip { get => simulatorIpTooltip; set => Set(ref simulatorIpTooltip, value, nameof(SimulatorIpTooltip)); }

        /// <summary>Battery charge in percent.</summary>
        public int SimulatorBatteryLevel { get => simulatorBatteryLevel; set => Set(ref simulatorBatteryLevel, value, nameof(SimulatorBatteryLevel)); }
        public bool SimulatorBatteryCharging { get => simulatorBatteryCharging; set => Set(ref simulatorBatteryCharging, value, nameof(SimulatorBatteryCharging)); }
        public bool ShowSimulatorBattery { get => showSimulatorBattery; set => Set(ref showSimulatorBattery, value, nameof(ShowSimulatorBattery)); }
        public bool HasSimNewBNoFuelGauge { get => hasSimNewBNoFuelGauge; set => Set(ref hasSimNewBNoFuelGauge, value, nameof(HasSimNewBNoFuelGauge)); }
        public int SimJuniorBatteryLevel { get => simJuniorBatteryLevel; set => Set(ref simJuniorBatteryLevel, value, nameof(SimJuniorBatteryLevel)); }

        /// <summary>The link box's WLAN signal as the simulator reports it.</summary>
        public int WlanStrength { get => wlanStrength; set => Set(ref wlanStrength, value, nameof(WlanStrength)); }

        public bool BloodTankEnabled { get => bloodTankEnabled; set => Set(ref bloodTankEnabled, value, nameof(BloodTankEnabled)); }

        /// <summary>Pack URI of the blood tank image for its fill level.</summary>
        public string BloodTankImageSource { get => bloodTankImageSource; set => Set(ref bloodTankImageSource, value, nameof(BloodTankImageSource)); }
        public bool BloodDrainEnabled { get => bloodDrainEnabled; set => Set(ref bloodDrainEnabled, value, nameof(BloodDrainEnabled)); }
        public int BloodDrainLevel { get => bloodDrainLevel; set => Set(ref bloodDrainLevel, value, nameof(BloodDrainLevel)); }

        public bool ShowRfidInRange { get => showRfidInRange; set => Set(ref showRfidInRange, value, nameof(ShowRfidInRange)); }
        public string RfIdInRangeText { get => rfIdInRangeText; set => Set(ref rfIdInRangeText, value, nameof(RfIdInRangeText)); }

        public bool ConnectionLostPcSimEngine { get => connectionLostPcSimEngine; set => Set(ref connectionLostPcSimEngine, value, nameof(ConnectionLostPcSimEngine)); }
        public bool ConnectionLostSimEnginePm { get => connectionLostSimEnginePm; set => Set(ref connectionLostSimEnginePm, value, nameof(ConnectionLostSimEnginePm)); }
        public bool ConnectionLostSimEngineCtg { get => connectionLostSimEngineCtg; set => Set(ref connectionLostSimEngineCtg, value, nameof(ConnectionLostSimEngineCtg)); }
        public bool ConnectionLostSimEngineSimView { get => connectionLostSimEngineSimView; set => Set(ref connectionLostSimEngineSimView, value, nameof(ConnectionLostSimEngineSimView)); }
        public bool ConnectionLostSimEngineLinkbox { get => connectionLostSimEngineLinkbox; set => Set(ref connectionLostSimEngineLinkbox, value, nameof(ConnectionLostSimEngineLinkbox)); }
        public bool ConnectionLostLinkboxSimulator { get => connectionLostLinkboxSimulator; set => Set(ref connectionLostLinkboxSimulator, value, nameof(ConnectionLostLinkboxSimulator)); }

        /// <summary>Raises the simulator's identity and connection once more, after the manager has set them all.</summary>
        public void UpdateSimulatorInformation()
        {
            // These names are raised even when Set found no change; SimulatorSerial is not among
            // them, so it reaches the view only through its own setter when its value changes.
            foreach (string name in new[] { nameof(ConnectionMode), nameof(SimulatorState), nameof(SimulatorIp), nameof(SimulatorName),
                nameof(SimulatorType), nameof(SimulatorIpText), nameof(SimulatorIpTooltip) })
            {
                NotifyPropertyChanged(name);
            }
        }

        public void setNeedAttention()
        {
            // A fresh argument is built on each call with SetPropertyEvenIfSelected false; with no
            // handler attached nothing happens.
            NeedAttentionArgs e = new NeedAttentionArgs();
            e.SetPropertyEvenIfSelected = false;
            this.NeedAttention?.Invoke(this, e);
        }

        /// <summary>
        /// Compares with object.Equals, which treats two nulls as equal and otherwise calls the
        /// stored value's Equals; value types are boxed for it. Example: battery 80 then 80 raises
        /// nothing, while 80 then 75 stores 75 and raises SimulatorBatteryLevel once.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
                return;
            // The field is written before the event so a handler that reads the property back gets
            // the new value.
            field = value;
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Protected so a derived class can raise a name of its own; with no subscriber the call
        /// does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
