// Stand-in for the outside library SimulatorService (more of its AirwayService): the airway and breathing
// members FensaRel's airway panels call. Plain stand-in (simulator): the values live in the shared in-memory
// parameter store under the parameter names FensaRel's own AirwayStatusManager mirrors, so the two generations
// of the airway model see one simulator. The range lists, the value/index converters and the preset support
// rule are AirwayStatusManager's (one copy, shared); the service's preset enum has the same numbers as
// AirwayStatusManager.AirwayPresetEnum (the "SAPS preset selection" parameter holds that number).
using System;
using System.Collections.Generic;
using FensaRel;
using NetClientLib;
using NetParamLibCS;
using SimulatorService.Events;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace SimulatorService
{
    /// <summary>The airway problems of the simulator, as one snapshot: FensaRel's AirwayIssueEventArgs under the
    /// name the airway views use.</summary>
    public class AirwayIssueArgs : AirwayIssueEventArgs
    {
        public AirwayIssueArgs(string pneumoLeft, string pneumoRight, int laryngospasm, bool pharyngeal, int tongueEdema, bool cervical, bool trismus, bool fbao, bool airflowBlocked, int stoma)
            : base(pneumoLeft, pneumoRight, laryngospasm, pharyngeal, tongueEdema, cervical, trismus, fbao, airflowBlocked, stoma)
        {
        }
    }

    public partial class AirwayService
    {
        /// <summary>Same numbers as AirwayStatusManager.AirwayPresetEnum (Custom, Normal, CannotIntubate, ...).</summary>
        public enum AirwayPresetEnum
        {
            Preset_None = 0,
            Preset_Healthy = 1,
            Preset_CantIntubate = 2,
            Preset_CantVentilate = 3,
            Preset_PneumothoraxWithResistance = 4,
            Preset_PneumothoraxWithResistanceLeft = 5,
            Preset_PneumothoraxWithResistanceRight = 6,
        }

        public static List<int> complianceRange = AirwayStatusManager.complianceRange;
        public static List<int> resistanceRange = AirwayStatusManager.resistanceRange;

        public event EventListener<AirwayIssueArgs> AirwayIssueChange;
        public event EventListener<bool> AirFlowBlockedChanged;
        public event EventListener<int> BreathAnimationStepChange;
        public event EventListener<int, int, int> ResistanceComplianceChange;
        public event EventListener<bool> StomachInflationDetectedChange;
        public event EventListener<bool> RightStemIntubationDetectedChange;
        public event EventListener<bool> BagMaskVentilationRunningChange;
        public event EventListener<int> StomaChanged;
        public event EventListener<bool> CO2ExhalationChange;
        public event EventListener ResetAllDocFired;
        public event EventListener BreathingPatternChange;
        public event EventListener ChestRiseChange;
        public event EventListener<bool> stomachDistentionEnabledChangedEvent;
        public event EventListener stomachDistentionReleaseAirEvent;
        public event EventListener<bool> LungRecruitmentFlagChange;
        public event EventListener PrepareForNewSessionChangedEvent;

        private const string Airway = "Zalrevel.Response.Airway.";

        private static T Param<T>(string name) where T : class
        {
            return (T)(object)Mirror(name);
        }

        private static void Listen(string name, Action action)
        {
            ((ParameterDocValue<int>)Mirror(name)).AddValueListener((s, a) => action());
        }

        /// <summary>Raises the service's events from the simulator's parameters (set up on first use).</summary>
        private bool listening;
        private void StartListening()
        {
            if (listening)
                return;
            listening = true;
            foreach (string name in new[] { "PneumothoraxLeftVer2", "PneumothoraxRightVer2", "Laryngospasm_Percent", "PharyngealObstruction",
                "TongueEdema_Percent", "DecreasedCervicalMotion", "Trismus", "FBAO", "TracheostomaOpening_Percent" })
                Listen(Airway + name, RaiseAirwayIssue);
            Listen(Airway + "TracheostomaOpening_Percent", () => StomaChanged?.Invoke(Param<ParameterDocValue<int>>(Airway + "TracheostomaOpening_Percent").paramValue));
            Listen(Airway + "AirFlowBlocked", () => AirFlowBlockedChanged?.Invoke(Param<ParameterDocValue<bool>>(Airway + "AirFlowBlocked").paramValue));
            foreach (string name in new[] { "LungCompliance_Percent", "LungResistanceLeft_Percent", "LungResistanceRight_Percent" })
                Listen(Airway + name, () => ResistanceComplianceChange?.Invoke(ComplianceParam, ResistanceLeftParam, ResistanceRightParam));
            foreach (string name in new[] { "SAPS_Spontaneous_Breath_Volume_Left_Lung", "SAPS_Spontaneous_Breath_Volume_Right_Lung", "VlungLeft", "VlungRight", "bagMaskVentilationDirection", "breathingDirection" })
                Listen(name, RaiseBreathStep);
            Listen("Stomach inflation/main", () => StomachInflationDetectedChange?.Invoke(StomachInflationDetectedParam));
            Listen("intubationMistakeBool", () => RightStemIntubationDetectedChange?.Invoke(Param<ParameterDocValue<bool>>("intubationMistakeBool").paramValue));
            Listen("bagMaskVentilationRunning", () => BagMaskVentilationRunningChange?.Invoke(Param<ParameterDocValue<bool>>("bagMaskVentilationRunning").paramValue));
            Listen("Zalrevel.Response.Respiration.CO2Exhalation", () => CO2ExhalationChange?.Invoke(CO2ExhalationParam));
            Listen("Reset All", () => ResetAllDocFired?.Invoke());
            Listen("Zalrevel.Response.Respiration.BreathingPattern", () => BreathingPatternChange?.Invoke());
            Listen("Zalrevel.Response.Respiration.ChestRise", () => ChestRiseChange?.Invoke());
            Listen(Airway + "StomachDistention.Enabled", () => stomachDistentionEnabledChangedEvent?.Invoke(EnableStomachDistention));
            Listen(Airway + "StomachDistention.ReleaseAir", () => stomachDistentionReleaseAirEvent?.Invoke());
            Listen("lungRecruitmentBool", () => LungRecruitmentFlagChange?.Invoke(Param<ParameterDocValue<bool>>("lungRecruitmentBool").paramValue));
            Listen("Scenario Started", () => { if (!Param<ParameterDocValue<bool>>("Scenario Started").paramValue) PrepareForNewSessionChangedEvent?.Invoke(); });
        }

        /// <summary>The animation step as AirwayStatusManager computes it (it reads the breathing directions it mirrors).</summary>
        private void RaiseBreathStep()
        {
            if (BreathAnimationStepChange == null)
                return;
            try
            {
                BreathAnimationStepChange(AirwayStatusManager.Instance.breathAnimationCombinedStepConverter(
                    Param<ParameterDocValue<int>>("SAPS_Spontaneous_Breath_Volume_Left_Lung").paramValue, Param<ParameterDocValue<int>>("SAPS_Spontaneous_Breath_Volume_Right_Lung").paramValue,
                    Param<ParameterDocValue<int>>("VlungLeft").paramValue, Param<ParameterDocValue<int>>("VlungRight").paramValue));
            }
            catch (Exception e)
            {
                // Until AirwayStatusManager is set up it has no direction parameters to read.
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        private void RaiseAirwayIssue()
        {
            AirwayIssueChange?.Invoke(new AirwayIssueArgs(
                Param<ParameterDocValue<string>>(Airway + "PneumothoraxLeftVer2").paramValue, Param<ParameterDocValue<string>>(Airway + "PneumothoraxRightVer2").paramValue,
                Param<ParameterDocValue<int>>(Airway + "Laryngospasm_Percent").paramValue, Param<ParameterDocValue<bool>>(Airway + "PharyngealObstruction").paramValue,
                Param<ParameterDocValue<int>>(Airway + "TongueEdema_Percent").paramValue, Param<ParameterDocValue<bool>>(Airway + "DecreasedCervicalMotion").paramValue,
                Param<ParameterDocValue<bool>>(Airway + "Trismus").paramValue, Param<ParameterDocValue<bool>>(Airway + "FBAO").paramValue,
                Param<ParameterDocValue<bool>>(Airway + "AirFlowBlocked").paramValue, Param<ParameterDocValue<int>>(Airway + "TracheostomaOpening_Percent").paramValue));
        }

        public int ComplianceParam
        {
            get { StartListening(); return Param<ParameterDocValue<int>>(Airway + "LungCompliance_Percent").paramValue; }
            set { StartListening(); Param<ParameterDocValue<int>>(Airway + "LungCompliance_Percent").paramValue = value; }
        }

        public int ResistanceLeftParam
        {
            get { return Param<ParameterDocValue<int>>(Airway + "LungResistanceLeft_Percent").paramValue; }
            set { StartListening(); Param<ParameterDocValue<int>>(Airway + "LungResistanceLeft_Percent").paramValue = value; }
        }

        public int ResistanceRightParam
        {
            get { return Param<ParameterDocValue<int>>(Airway + "LungResistanceRight_Percent").paramValue; }
            set { StartListening(); Param<ParameterDocValue<int>>(Airway + "LungResistanceRight_Percent").paramValue = value; }
        }

        public bool StomachInflationDetectedParam
        {
            get { return Param<ParameterDocValue<bool>>("Stomach inflation/main").paramValue; }
        }

        public bool CO2ExhalationParam
        {
            get { return Param<ParameterDocValue<bool>>("Zalrevel.Response.Respiration.CO2Exhalation").paramValue; }
            set { Param<ParameterDocValue<bool>>("Zalrevel.Response.Respiration.CO2Exhalation").paramValue = value; }
        }

        public bool EnableStomachDistention
        {
            get { StartListening(); return Param<ParameterDocValue<bool>>(Airway + "StomachDistention.Enabled").paramValue; }
            set { Param<ParameterDocValue<bool>>(Airway + "StomachDistention.Enabled").paramValue = value; }
        }

        public string BreathingPattern
        {
            get { StartListening(); return Param<ParameterDocValue<string>>("Zalrevel.Response.Respiration.BreathingPattern").paramValue; }
            set { Param<ParameterDocValue<string>>("Zalrevel.Response.Respiration.BreathingPattern").paramValue = value; }
        }

        public string ChestRise
        {
            get { StartListening(); return Param<ParameterDocValue<string>>("Zalrevel.Response.Respiration.ChestRise").paramValue; }
            set { Param<ParameterDocValue<string>>("Zalrevel.Response.Respiration.ChestRise").paramValue = value; }
        }

        public int LungRecruitmentParam
        {
            get { StartListening(); return Param<ParameterDocValue<int>>(Airway + "OpenBreaths.MinNrOKVentsPhase1").paramValue; }
            set { Param<ParameterDocValue<int>>(Airway + "OpenBreaths.MinNrOKVentsPhase1").paramValue = value; }
        }

        public int LungRecruitmentParam2
        {
            get { return Param<ParameterDocValue<int>>(Airway + "OpenBreaths.MinNrOKVentsPhase2").paramValue; }
            set { Param<ParameterDocValue<int>>(Airway + "OpenBreaths.MinNrOKVentsPhase2").paramValue = value; }
        }

        /// <summary>The preset the simulator runs (the number of AirwayPresetEnum).</summary>
        public int PresetSelectionDoc
        {
            get { StartListening(); return Param<ParameterDocValue<int>>("SAPS preset selection").paramValue; }
        }

        public void setAirwayClosed(bool enable)
        {
            Param<ParameterDocValue<bool>>(Airway + "TongueFallback").paramValue = enable;
        }

        public void StomachReleaseAir()
        {
            Param<ParameterDocEvent>(Airway + "StomachDistention.ReleaseAir").TriggerEvent(this, EventArgs.Empty);
        }

        public void StomachFillAir()
        {
            Param<ParameterDocEvent>(Airway + "StomachDistention.Inflate").TriggerEvent(this, EventArgs.Empty);
        }

        public void triggerResetAll() { Param<ParameterDocEvent>("Reset All").TriggerEvent(this, EventArgs.Empty); }
        public void triggerCantIntubate() { Param<ParameterDocEvent>("Can ventilate, Can't intubate").TriggerEvent(this, EventArgs.Empty); }
        public void triggerCantVentilate() { Param<ParameterDocEvent>("Can't ventilate, Can't intubate").TriggerEvent(this, EventArgs.Empty); }
        public void triggerPneumothoraxWithResistance() { Param<ParameterDocEvent>("Bilateral tension pneumothorax").TriggerEvent(this, EventArgs.Empty); }
        public void triggerPneumothoraxWithResistanceLeft() { Param<ParameterDocEvent>("Left sided tension pneumothorax").TriggerEvent(this, EventArgs.Empty); }
        public void triggerPneumothoraxWithResistanceRight() { Param<ParameterDocEvent>("Right sided tension pneumothorax").TriggerEvent(this, EventArgs.Empty); }

        public static bool IsAirwayPresetSupported(AirwayPresetEnum preset, ManikinNameEnum manikin)
        {
            return AirwayStatusManager.IsAirwayPresetSupported((AirwayStatusManager.AirwayPresetEnum)(int)preset, manikin);
        }

        public int complianceValueToIndexConverter(int comp) { return AirwayStatusManager.Instance.complianceValueToIndexConverter(comp); }
        public int complianceIndexToValueConverter(int comp) { return AirwayStatusManager.Instance.complianceIndexToValueConverter(comp); }
        public int resistanceValueToIndexConverter(int res) { return AirwayStatusManager.Instance.resistanceValueToIndexConverter(res); }
        public int resistanceIndexToValueConverter(int res) { return AirwayStatusManager.Instance.resistanceIndexToValueConverter(res); }
        public int obstructionConverter(double obs) { return AirwayStatusManager.Instance.obstructionConverter(obs); }
    }
}
