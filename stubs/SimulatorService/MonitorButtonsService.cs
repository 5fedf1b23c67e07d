// Stand-in for the outside library SimulatorService (its MonitorButtonsService): the learner patient monitor's
// remote buttons. Plain stand-in (simulator): each sensor, alarm, volume and power state is a parameter of the
// shared in-memory store ("PatientMonitor.<name>"); a button press changes the parameter and a change of the
// parameter, from here or from the link, raises the service's event.
using System;
using System.Collections.Generic;
using NetParamLibCS;
using SimulatorService.Events;

namespace SimulatorService
{
    public class MonitorButtonsService : ServiceBase
    {
        private const string Prefix = "PatientMonitor.";

        /// <summary>The sensor names the buttons carry as tags, in the order the monitor lists them.</summary>
        private static readonly string[] Sensors = { "ECG", "Pads", "SpO2", "ABP", "CVP", "PAP", "CO2", "CTG", "ECG2", "Tperi", "Tblood" };

        public event EventListener<bool> EcgCheckedChanged, PadsCheckedChanged, Spo2CheckedChanged, AbpCheckedChanged, CvpCheckedChanged,
            PapCheckedChanged, Co2CheckedChanged, CtgCheckedChanged, Ecg2CheckedChanged, TperiCheckedChanged, TbloodCheckedChanged;
        public event EventListener<bool> AlarmsOnChanged, PowerOnChanged, CprFeedbackChanged, SessionPausedChanged;
        public event EventListener<int> AlarmVolumeChanged, DefibVolumeChanged, MetronomeValueChanged, LayoutIndexChanged;
        public event EventListener<List<string>, bool> MonitorLayoutChanged;

        private bool initialized;

        private static ParameterDocValue<bool> Flag(string name) { return (ParameterDocValue<bool>)Mirror(Prefix + name); }
        private static ParameterDocValue<int> Number(string name) { return (ParameterDocValue<int>)Mirror(Prefix + name); }

        /// <summary>Starts following the monitor's parameters (once).</summary>
        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            foreach (string sensor in Sensors)
            {
                string name = sensor;
                Flag(name).AddValueListener((s, a) => RaiseSensor(name));
            }
            Flag("AlarmsPaused").AddValueListener((s, a) => AlarmsOnChanged?.Invoke(Flag("AlarmsPaused").paramValue));
            Flag("PowerOn").AddValueListener((s, a) => PowerOnChanged?.Invoke(PowerOn));
            Flag("CprFeedback").AddValueListener((s, a) => CprFeedbackChanged?.Invoke(IsCprFeedbackShown));
            Flag("SessionPaused").AddValueListener((s, a) => SessionPausedChanged?.Invoke(Flag("SessionPaused").paramValue));
            Number("AlarmVolume").AddValueListener((s, a) => AlarmVolumeChanged?.Invoke(AlarmVolume));
            Number("DefibVolume").AddValueListener((s, a) => DefibVolumeChanged?.Invoke(DefibVolume));
            Number("Metronome").AddValueListener((s, a) => MetronomeValueChanged?.Invoke(MetronomeValue));
            Number("LayoutIndex").AddValueListener((s, a) => LayoutIndexChanged?.Invoke(LayoutIndex));
            ((ParameterDocValue<string>)Mirror(Prefix + "ActiveSensors")).AddValueListener((s, a) => RaiseLayout());
            Flag("IsDefibMonitor").AddValueListener((s, a) => RaiseLayout());
        }

        /// <summary>Raises every event once with the current state.</summary>
        public void TriggerEventsWithInitialState()
        {
            foreach (string sensor in Sensors)
                RaiseSensor(sensor);
            AlarmsOnChanged?.Invoke(Flag("AlarmsPaused").paramValue);
            PowerOnChanged?.Invoke(PowerOn);
            CprFeedbackChanged?.Invoke(IsCprFeedbackShown);
            AlarmVolumeChanged?.Invoke(AlarmVolume);
            DefibVolumeChanged?.Invoke(DefibVolume);
            MetronomeValueChanged?.Invoke(MetronomeValue);
            LayoutIndexChanged?.Invoke(LayoutIndex);
            RaiseLayout();
        }

        private void RaiseSensor(string sensor)
        {
            bool value = Flag(sensor).paramValue;
            EventListener<bool> handler = null;
            switch (sensor)
            {
                case "ECG": handler = EcgCheckedChanged; break;
                case "Pads": handler = PadsCheckedChanged; break;
                case "SpO2": handler = Spo2CheckedChanged; break;
                case "ABP": handler = AbpCheckedChanged; break;
                case "CVP": handler = CvpCheckedChanged; break;
                case "PAP": handler = PapCheckedChanged; break;
                case "CO2": handler = Co2CheckedChanged; break;
                case "CTG": handler = CtgCheckedChanged; break;
                case "ECG2": handler = Ecg2CheckedChanged; break;
                case "Tperi": handler = TperiCheckedChanged; break;
                case "Tblood": handler = TbloodCheckedChanged; break;
            }
            handler?.Invoke(value);
        }

        private void RaiseLayout()
        {
            string active = ((ParameterDocValue<string>)Mirror(Prefix + "ActiveSensors")).paramValue ?? "";
            MonitorLayoutChanged?.Invoke(new List<string>(active.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)), IsDefibMonitor);
        }

        public bool IsEcgChecked => Flag("ECG").paramValue;
        public bool IsPadsChecked => Flag("Pads").paramValue;
        public bool IsSpo2Checked => Flag("SpO2").paramValue;
        public bool IsAbpChecked => Flag("ABP").paramValue;
        public bool IsCvpChecked => Flag("CVP").paramValue;
        public bool IsPapChecked => Flag("PAP").paramValue;
        public bool IsCo2Checked => Flag("CO2").paramValue;
        public bool IsCtgChecked => Flag("CTG").paramValue;
        public bool IsEcg2Checked => Flag("ECG2").paramValue;
        public bool IsTperiChecked => Flag("Tperi").paramValue;
        public bool IsTbloodChecked => Flag("Tblood").paramValue;
        public bool IsCtgOn => Flag("CtgOn").paramValue;
        public bool PowerOn => Flag("PowerOn").paramValue;
        public bool IsCprFeedbackShown => Flag("CprFeedback").paramValue;
        public bool HasMetronome => Flag("HasMetronome").paramValue;
        public bool IsDefibMonitor => Flag("IsDefibMonitor").paramValue;
        public int MetronomeValue => Number("Metronome").paramValue;
        public int LayoutIndex => Number("LayoutIndex").paramValue;
        public int AlarmVolume => Number("AlarmVolume").paramValue;
        public int DefibVolume => Number("DefibVolume").paramValue;

        public void SetAlarmVolume(int volume) { Number("AlarmVolume").paramValue = volume; }
        public void SetDefibVolume(int volume) { Number("DefibVolume").paramValue = volume; }

        /// <summary>Connects or disconnects the sensor the button names.</summary>
        public void HandleSensorButtonClick(string sensor)
        {
            if (Array.IndexOf(Sensors, sensor) >= 0)
                Flag(sensor).paramValue = !Flag(sensor).paramValue;
        }

        public void HandleNbpClick() { ((ParameterDocEvent)Mirror(Prefix + "NBP")).TriggerEvent(this, EventArgs.Empty); }
        public void TogglePower() { Flag("PowerOn").paramValue = !PowerOn; }
        public void ToggleEfm() { Flag("CtgOn").paramValue = !IsCtgOn; }
        public void ToggleMetronome() { Number("Metronome").paramValue = MetronomeValue == 0 ? 1 : 0; }
        public void ToggleCprFeedback() { Flag("CprFeedback").paramValue = !IsCprFeedbackShown; }
        public void ToggleAlarmPause() { Flag("AlarmsPaused").paramValue = !Flag("AlarmsPaused").paramValue; }
        public void ToggleAlarmSilence() { ((ParameterDocEvent)Mirror(Prefix + "SilenceAlarms")).TriggerEvent(this, EventArgs.Empty); }
        public void ClosePmPopups() { ((ParameterDocEvent)Mirror(Prefix + "ClosePopups")).TriggerEvent(this, EventArgs.Empty); }

        /// <summary>Seconds an alarm pause lasts on the monitor.</summary>
        public int GetAlarmPauseTimeout()
        {
            int seconds = Number("AlarmPauseTimeout").paramValue;
            return seconds > 0 ? seconds : 120;
        }
    }
}
