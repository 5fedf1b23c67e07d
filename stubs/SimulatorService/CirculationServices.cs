// Stand-in for the outside library SimulatorService (its circulation, bleeding, secretion, convulsion, uterus and
// miscellaneous services, with the Circulation and EventArgTypes namespaces). Plain stand-in (simulator): the
// services are the newer face of the same simulator parameters that FensaRel's own Circulation_FluidsManager
// mirrors, so each service reads, writes and listens through that manager (set up once, on the first
// Initialize) and hands out FensaRel's own event-argument classes. The model-mode bleeding locations, which the
// manager does not hold, are parameters of the shared in-memory store ("ModelModeBleeding.<Location>.Rate/.Type").
// What a manikin supports (convulsion types, torso motions, muscle tones, seizure options) is 016's
// ManikinCapabilitiesModel's answer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FensaRel;
using NetParamLibCS;
using SimulatorApi;
using SimulatorService.Events;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace SimulatorService.EventArgTypes
{
    /// <summary>The bleeding of the model-mode locations (rate per minute and bleeding type each).</summary>
    public class ModelModeBleedingEventArgs : EventArgs
    {
        public class BleedingLocation
        {
            public double RatePerMinute { get; set; }
            public string BleedingType { get; set; }
        }

        public BleedingLocation Thorax { get; set; }
        public BleedingLocation Neck { get; set; }
        public BleedingLocation Head { get; set; }
        public BleedingLocation UpperArm { get; set; }
        public BleedingLocation LowerArm { get; set; }
        public BleedingLocation Hand { get; set; }
        public BleedingLocation Pelvis { get; set; }
        public BleedingLocation Femur { get; set; }
        public BleedingLocation LowerLeg { get; set; }
        public BleedingLocation Foot { get; set; }
        public BleedingLocation Abdomen { get; set; }
        public BleedingLocation Retroperitoneal { get; set; }
    }
}

namespace SimulatorService.Circulation
{
    /// <summary>A pulse site in the pulses menu, with its choices.</summary>
    public class PulseMenuItem
    {
        public string Header { get; set; }
        public string Tag { get; set; }
        public ObservableCollection<PulseSubMenuItem> SubItems { get; } = new ObservableCollection<PulseSubMenuItem>();
    }

    /// <summary>One pulse value to choose for a site.</summary>
    public class PulseSubMenuItem
    {
        public string Header { get; set; }
        public string Tag { get; set; }
        public bool IsEnabled { get; set; }
        public AllResponsesEnum PulseType { get; set; }
    }
}

namespace SimulatorService
{
    /// <summary>Sets up FensaRel's circulation/fluids parameter model once for all the services.</summary>
    internal static class CirculationModel
    {
        private static bool setUp;

        internal static Circulation_FluidsManager Get()
        {
            Circulation_FluidsManager manager = Circulation_FluidsManager.Instance;
            lock (typeof(CirculationModel))
            {
                if (!setUp)
                {
                    setUp = true;
                    manager.SetupParameters();
                }
            }
            return manager;
        }
    }

    public class CirculationService : ServiceBase
    {
        public event EventListener<object, PulseEventArgs, PulseEventArgs> PulsesChanged;
        public event EventListener<object, CapillaryRefillTimeEventArgs> CapillaryRefillChanged;
        public event EventListener<bool> SilencePulsesUpdate;
        public event EventListener<bool> PulseRulesUpdate;
        public event EventListener<double> HeartRateChanged;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            Circulation_FluidsManager manager = CirculationModel.Get();
            manager.PulsesChangedFromServer += (s, args, adjusted) => PulsesChanged?.Invoke(this, args, adjusted);
            manager.CapillaryRefillTimeChangedFromServer += (s, args) => CapillaryRefillChanged?.Invoke(this, args);
            manager.SilencePulsesUpdate += value => SilencePulsesUpdate?.Invoke(value);
            manager.PulseRulesUpdate += value => PulseRulesUpdate?.Invoke(value);
            ((ParameterDocValue<double>)Mirror("HeartRate")).AddValueListener((s, a) => HeartRateChanged?.Invoke(((ParameterDocValue<double>)Mirror("HeartRate")).paramValue));
        }

        public void TriggerEventsWithInitialState()
        {
            CirculationModel.Get().ResendServerChanges();
            HeartRateChanged?.Invoke(((ParameterDocValue<double>)Mirror("HeartRate")).paramValue);
        }

        /// <summary>Sets the given pulses (in PulseEventArgs order); null leaves a site as it is.</summary>
        public void SetPulseValues(PulseEnum? central, PulseEnum? neck, PulseEnum? femoral, PulseEnum? leftLeg, PulseEnum? rightLeg, PulseEnum? leftFoot,
            PulseEnum? rightFoot, PulseEnum? leftArm, PulseEnum? rightArm, PulseEnum? leftHand, PulseEnum? rightHand, PulseEnum? umbilical)
        {
            Circulation_FluidsManager m = CirculationModel.Get();
            if (central.HasValue) m.PulseCentral = central.Value;
            if (neck.HasValue) m.PulseNeck = neck.Value;
            if (femoral.HasValue) m.PulseFemoral = femoral.Value;
            if (leftLeg.HasValue) m.PulseLeftLeg = leftLeg.Value;
            if (rightLeg.HasValue) m.PulseRightLeg = rightLeg.Value;
            if (leftFoot.HasValue) m.PulseLeftFoot = leftFoot.Value;
            if (rightFoot.HasValue) m.PulseRightFoot = rightFoot.Value;
            if (leftArm.HasValue) m.PulseLeftArm = leftArm.Value;
            if (rightArm.HasValue) m.PulseRightArm = rightArm.Value;
            if (leftHand.HasValue) m.PulseLeftHand = leftHand.Value;
            if (rightHand.HasValue) m.PulseRightHand = rightHand.Value;
            if (umbilical.HasValue) m.PulseUmbilical = umbilical.Value;
        }

        public void SetAllPulses(PulseEventArgs pulses)
        {
            SetPulseValues(pulses.PulseCentral, pulses.PulseNeck, pulses.PulseFemoral, pulses.PulseLeftLeg, pulses.PulseRightLeg, pulses.PulseLeftFoot,
                pulses.PulseRightFoot, pulses.PulseLeftArm, pulses.PulseRightArm, pulses.PulseLeftHand, pulses.PulseRightHand, pulses.PulseUmbilical);
        }

        public void SetPulseVariable(AllResponsesEnum site, PulseEnum value)
        {
            PulseEventArgs pulses = PulseEventArgs.CreateDefaultPulseEventArgs();
            pulses.setPulseVariable(site, value);
            SetPulseValues(site == AllResponsesEnum.ecg_Pulses_Central ? value : (PulseEnum?)null, null, null,
                site == AllResponsesEnum.ecg_Pulses_LeftLeg ? value : (PulseEnum?)null, site == AllResponsesEnum.ecg_Pulses_RightLeg ? value : (PulseEnum?)null,
                site == AllResponsesEnum.ecg_Pulses_LeftFoot ? value : (PulseEnum?)null, site == AllResponsesEnum.ecg_Pulses_RightFoot ? value : (PulseEnum?)null,
                site == AllResponsesEnum.ecg_Pulses_LeftArm ? value : (PulseEnum?)null, site == AllResponsesEnum.ecg_Pulses_RightArm ? value : (PulseEnum?)null,
                site == AllResponsesEnum.ecg_Pulses_LeftHand ? value : (PulseEnum?)null, site == AllResponsesEnum.ecg_Pulses_RightHand ? value : (PulseEnum?)null, null);
        }

        public double CapillaryRefillTimeSternum => CirculationModel.Get().CapillaryRefillTimeSternum;
        public double CapillaryRefillTimeLeftHand => CirculationModel.Get().CapillaryRefillTimeLeftHand;
        public void SetCapillaryRefillTimeSternum(double seconds) { CirculationModel.Get().CapillaryRefillTimeSternum = seconds; }
        public void SetCapillaryRefillTimeLeftHand(double seconds) { CirculationModel.Get().CapillaryRefillTimeLeftHand = seconds; }
        public void SetCapillaryRefillTimeEnabled(bool enabled) { CirculationModel.Get().EnableCapillaryRefill = enabled; }
        public void SetSilencePulses(bool silence) { ((ParameterDocValue<bool>)Mirror("Zalrevel.Response.Pulses.Silence")).paramValue = silence; }
        public void SetPulseRulesEnabled(bool enabled) { ((ParameterDocValue<bool>)Mirror("Zalrevel.Response.Pulses.EnablePulseRules")).paramValue = enabled; }

        /// <summary>Each pulse site: its set value, its value after the simulator's pulse rules, and its setter.</summary>
        public PulseEnum PulseCentralEnum => CirculationModel.Get().PulseCentral;
        public PulseEnum PulseAdjustedCentral => CirculationModel.Get().PulseAdjustedCentral;
        public void SetPulseCentral(PulseEnum value) { CirculationModel.Get().PulseCentral = value; }
        public PulseEnum PulseNeckEnum => CirculationModel.Get().PulseNeck;
        public PulseEnum PulseAdjustedNeck => CirculationModel.Get().PulseAdjustedNeck;
        public void SetPulseNeck(PulseEnum value) { CirculationModel.Get().PulseNeck = value; }
        public PulseEnum PulseFemoralEnum => CirculationModel.Get().PulseFemoral;
        public PulseEnum PulseAdjustedFemoral => CirculationModel.Get().PulseAdjustedFemoral;
        public void SetPulseFemoral(PulseEnum value) { CirculationModel.Get().PulseFemoral = value; }
        public PulseEnum PulseLeftLegEnum => CirculationModel.Get().PulseLeftLeg;
        public PulseEnum PulseAdjustedLeftLeg => CirculationModel.Get().PulseAdjustedLeftLeg;
        public void SetPulseLeftLeg(PulseEnum value) { CirculationModel.Get().PulseLeftLeg = value; }
        public PulseEnum PulseRightLegEnum => CirculationModel.Get().PulseRightLeg;
        public PulseEnum PulseAdjustedRightLeg => CirculationModel.Get().PulseAdjustedRightLeg;
        public void SetPulseRightLeg(PulseEnum value) { CirculationModel.Get().PulseRightLeg = value; }
        public PulseEnum PulseLeftFootEnum => CirculationModel.Get().PulseLeftFoot;
        public PulseEnum PulseAdjustedLeftFoot => CirculationModel.Get().PulseAdjustedLeftFoot;
        public void SetPulseLeftFoot(PulseEnum value) { CirculationModel.Get().PulseLeftFoot = value; }
        public PulseEnum PulseRightFootEnum => CirculationModel.Get().PulseRightFoot;
        public PulseEnum PulseAdjustedRightFoot => CirculationModel.Get().PulseAdjustedRightFoot;
        public void SetPulseRightFoot(PulseEnum value) { CirculationModel.Get().PulseRightFoot = value; }
        public PulseEnum PulseLeftArmEnum => CirculationModel.Get().PulseLeftArm;
        public PulseEnum PulseAdjustedLeftArm => CirculationModel.Get().PulseAdjustedLeftArm;
        public void SetPulseLeftArm(PulseEnum value) { CirculationModel.Get().PulseLeftArm = value; }
        public PulseEnum PulseRightArmEnum => CirculationModel.Get().PulseRightArm;
        public PulseEnum PulseAdjustedRightArm => CirculationModel.Get().PulseAdjustedRightArm;
        public void SetPulseRightArm(PulseEnum value) { CirculationModel.Get().PulseRightArm = value; }
        public PulseEnum PulseLeftHandEnum => CirculationModel.Get().PulseLeftHand;
        public PulseEnum PulseAdjustedLeftHand => CirculationModel.Get().PulseAdjustedLeftHand;
        public void SetPulseLeftHand(PulseEnum value) { CirculationModel.Get().PulseLeftHand = value; }
        public PulseEnum PulseRightHandEnum => CirculationModel.Get().PulseRightHand;
        public PulseEnum PulseAdjustedRightHand => CirculationModel.Get().PulseAdjustedRightHand;
        public void SetPulseRightHand(PulseEnum value) { CirculationModel.Get().PulseRightHand = value; }
        public PulseEnum PulseUmbilicalEnum => CirculationModel.Get().PulseUmbilical;
        public PulseEnum PulseAdjustedUmbilical => CirculationModel.Get().PulseAdjustedUmbilical;
        public void SetPulseUmbilical(PulseEnum value) { CirculationModel.Get().PulseUmbilical = value; }

        public bool PulseRulesEnabled => ((ParameterDocValue<bool>)Mirror("Zalrevel.Response.Pulses.EnablePulseRules")).paramValue;
    }

    public class BleedingService : ServiceBase
    {
        private static readonly string[] Locations = { "Thorax", "Neck", "Head", "UpperArm", "LowerArm", "Hand", "Pelvis", "Femur", "LowerLeg", "Foot", "Abdomen", "Retroperitoneal" };

        public event EventListener<object, BleedingEventArgs> BleedingChanged;
        public event EventListener<object, long> BleedingRateFactorChanged;
        public event EventListener<EventArgTypes.ModelModeBleedingEventArgs> ModelModeBleedingChanged;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            Circulation_FluidsManager manager = CirculationModel.Get();
            manager.BleedingChangedFromServer += (s, args) => BleedingChanged?.Invoke(this, args);
            manager.BleedingFactorChangedFromServer += (s, factor) => BleedingRateFactorChanged?.Invoke(this, factor);
            foreach (string location in Locations)
            {
                ((ParameterDocValue<double>)Mirror("ModelModeBleeding." + location + ".Rate")).AddValueListener((s, a) => RaiseModelMode());
                ((ParameterDocValue<string>)Mirror("ModelModeBleeding." + location + ".Type")).AddValueListener((s, a) => RaiseModelMode());
            }
        }

        public void TriggerEventsWithInitialState()
        {
            Circulation_FluidsManager manager = CirculationModel.Get();
            BleedingChanged?.Invoke(this, new BleedingEventArgs(manager.LowerPortBleedingEnable, manager.UpperPortBleedingEnable, manager.LowerPortBleedingValue,
                manager.UpperPortBleedingValue, manager.LowerPortIsVenous, manager.UpperPortIsVenous, manager.BloodFlow, manager.HasBleeding,
                manager.UterusBleedingMlPerMin, manager.BloodLossMl, manager.BloodTankLossMl, manager.BloodTankStartVolumeMl));
            BleedingRateFactorChanged?.Invoke(this, manager.BleedingRateFactor);
            RaiseModelMode();
        }

        private void RaiseModelMode()
        {
            var args = new EventArgTypes.ModelModeBleedingEventArgs();
            foreach (string location in Locations)
            {
                var value = new EventArgTypes.ModelModeBleedingEventArgs.BleedingLocation
                {
                    RatePerMinute = ((ParameterDocValue<double>)Mirror("ModelModeBleeding." + location + ".Rate")).paramValue,
                    BleedingType = ((ParameterDocValue<string>)Mirror("ModelModeBleeding." + location + ".Type")).paramValue,
                };
                typeof(EventArgTypes.ModelModeBleedingEventArgs).GetProperty(location).SetValue(args, value);
            }
            ModelModeBleedingChanged?.Invoke(args);
        }

        /// <summary>Sets the given bleeding values (in BleedingEventArgs order); null leaves a value as it is.</summary>
        public void SetBleedingValues(bool? lowerPortEnabled = null, bool? upperPortEnabled = null, int? lowerPortValue = null, int? upperPortValue = null,
            bool? lowerPortIsVenous = null, bool? upperPortIsVenous = null, int? bloodFlow = null, bool? hasBleeding = null, int? uterusBleedingMlPerMin = null,
            int? bloodLossMl = null, int? bloodTankLossMl = null, int? filledBloodTankVolume = null)
        {
            Circulation_FluidsManager m = CirculationModel.Get();
            if (lowerPortEnabled.HasValue) m.LowerPortBleedingEnable = lowerPortEnabled.Value;
            if (upperPortEnabled.HasValue) m.UpperPortBleedingEnable = upperPortEnabled.Value;
            if (lowerPortValue.HasValue) m.LowerPortBleedingValue = lowerPortValue.Value;
            if (upperPortValue.HasValue) m.UpperPortBleedingValue = upperPortValue.Value;
            if (lowerPortIsVenous.HasValue) m.LowerPortIsVenous = lowerPortIsVenous.Value;
            if (upperPortIsVenous.HasValue) m.UpperPortIsVenous = upperPortIsVenous.Value;
            if (bloodFlow.HasValue) m.BloodFlow = bloodFlow.Value;
            if (uterusBleedingMlPerMin.HasValue) m.UterusBleedingMlPerMin = uterusBleedingMlPerMin.Value;
            if (bloodLossMl.HasValue) m.BloodLossMl = bloodLossMl.Value;
            if (filledBloodTankVolume.HasValue) m.BloodTankStartVolumeMl = filledBloodTankVolume.Value;
        }

        public void SetBleedingRateHardwareFactor(int factor) { CirculationModel.Get().BleedingRateFactor = factor; }
        public int BleedingFilledBloodTankVolumeMl => CirculationModel.Get().BloodTankStartVolumeMl;
        public int BleedingBloodTankLossMl => CirculationModel.Get().BloodTankLossMl;
    }

    public class SecretionService : ServiceBase
    {
        public event EventListener<SecretionsEventArgs> SecretionsChanged;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            CirculationModel.Get().SecretionsChangeFromServer += (s, args) => Raise(args);
            UrineBag.AddValueListener((s, a) => Raise(CirculationModel.Get().CurrentSecretionsValue));
        }

        public void TriggerEventsWithInitialState()
        {
            Raise(CirculationModel.Get().CurrentSecretionsValue);
        }

        /// <summary>The urine in the bag, in ml.</summary>
        private static ParameterDocValue<double> UrineBag => (ParameterDocValue<double>)Mirror("UrineBagVolume");

        private void Raise(SecretionsEventArgs args)
        {
            args.BagUrineVolume = UrineBag.paramValue;
            SecretionsChanged?.Invoke(args);
        }

        public int SweatAmount => CirculationModel.Get().SecretionSweatAmount;

        /// <summary>
        /// Sets the given secretions; null leaves one as it is. The body-fluid values after the first seven
        /// (newer manikins) are simulator parameters of their own.
        /// </summary>
        public void SetSecretionValues(bool? eyes = null, bool? ears = null, bool? nose = null, bool? mouth = null, bool? froth = null, string urineFlowType = null, int? sweatAmount = null,
            int? oralLiquidContent = null, int? airwayLiquidContent = null, bool? regurgitateEnabled = null, bool? voiding = null, int? vaginalLiquids = null, double? intraVesicaVolume = null)
        {
            if (oralLiquidContent.HasValue) ((ParameterDocValue<int>)Mirror("Secretion.OralLiquidContent")).paramValue = oralLiquidContent.Value;
            if (airwayLiquidContent.HasValue) ((ParameterDocValue<int>)Mirror("Secretion.AirwayLiquidContent")).paramValue = airwayLiquidContent.Value;
            if (regurgitateEnabled.HasValue) ((ParameterDocValue<bool>)Mirror("Secretion.Regurgitate")).paramValue = regurgitateEnabled.Value;
            if (voiding.HasValue) ((ParameterDocValue<bool>)Mirror("Secretion.Voiding")).paramValue = voiding.Value;
            if (vaginalLiquids.HasValue) ((ParameterDocValue<int>)Mirror("Secretion.VaginalLiquids")).paramValue = vaginalLiquids.Value;
            if (intraVesicaVolume.HasValue) ((ParameterDocValue<double>)Mirror("Secretion.IntraVesicaVolume")).paramValue = intraVesicaVolume.Value;

            Circulation_FluidsManager m = CirculationModel.Get();
            if (eyes.HasValue) m.SecretionEyes = eyes.Value;
            if (ears.HasValue) m.SecretionEars = ears.Value;
            if (nose.HasValue) m.SecretionNose = nose.Value;
            if (mouth.HasValue) m.SecretionMouth = mouth.Value;
            if (froth.HasValue) m.SecretionFroth = froth.Value;
            if (urineFlowType != null) m.UrineFlowType = urineFlowType;
            if (sweatAmount.HasValue) m.SecretionSweatAmount = sweatAmount.Value;
        }
    }

    public class MiscService : ServiceBase
    {
        public event EventListener<bool> FontanelleChanged;
        public event EventListener<bool> EnlargedLiverChanged;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            Circulation_FluidsManager manager = CirculationModel.Get();
            manager.FontanellesChangedFromServer += (s, a) => FontanelleChanged?.Invoke(manager.Fontanelles);
            manager.EnlargedLiverChangedFromServer += (s, a) => EnlargedLiverChanged?.Invoke(manager.EnlargedLiver);
        }

        public void TriggerEventsWithInitialState()
        {
            Circulation_FluidsManager manager = CirculationModel.Get();
            FontanelleChanged?.Invoke(manager.Fontanelles);
            EnlargedLiverChanged?.Invoke(manager.EnlargedLiver);
        }

        public void SetFontanelleIsFull(bool full) { CirculationModel.Get().Fontanelles = full; }
        public void SetEnlargedLiver(bool enlarged) { CirculationModel.Get().EnlargedLiver = enlarged; }
    }

    public class UterusService : ServiceBase
    {
        public event EventListener<UterusEventArgs> UterusChanged;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            CirculationModel.Get().BoggyUterusChangedFromServer += (s, args) => UterusChanged?.Invoke(args);
        }

        public void TriggerEventsWithInitialState()
        {
            Circulation_FluidsManager m = CirculationModel.Get();
            UterusChanged?.Invoke(new UterusEventArgs(m.UterusMassageResponse, m.UterusTone, m.UterusActualTone));
        }

        public UterusMassageResponseEnum UterusMassageResponse => CirculationModel.Get().UterusMassageResponse;
        public int PregnantUterusTone => CirculationModel.Get().UterusTone;
        public int UterusActualTone => CirculationModel.Get().UterusActualTone;
        public void SetUterusTone(int tone) { CirculationModel.Get().UterusTone = tone; }
        public void SetUterusMassageResponse(UterusMassageResponseEnum response) { CirculationModel.Get().UterusMassageResponse = response; }
    }

    public class ConvulsionService : ServiceBase
    {
        public event EventListener<int> SeizureIntensityPercentChanged;
        public event EventListener<ConvulsionTypeEnum> ConvulsionTypeChanged;
        public event EventListener<int> TorsoMotionPercentChanged;
        public event EventListener<MuscleToneTypeEnum> MuscleToneTypeChanged;
        public event EventListener<bool> IsHeadLimpActiveChanged;
        public event EventListener<bool> IsHeadSeizureActiveChanged;
        public event EventListener<bool> IsEyeSeizureActiveChanged;

        private bool initialized;

        public ConvulsionService() : this(null)
        {
        }

        /// <summary>The simulator's parameters; the stand-in serves them all from the one store, so none are needed.</summary>
        public ConvulsionService(ISimulatorParameters parameters)
        {
        }

        public void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            Circulation_FluidsManager m = CirculationModel.Get();
            m.SeizureIntensity_PercentChangedFromServer += (s, a) => SeizureIntensityPercentChanged?.Invoke(SeizureIntensityPercent);
            m.ConvulsionChangedFromServer += (s, a) => ConvulsionTypeChanged?.Invoke(ConvulsionType);
            m.TorsoMotionChangedFromServer += (s, a) => TorsoMotionPercentChanged?.Invoke(TorsoMotionPercent);
            m.MuscleToneChangedFromServer += (s, a) => MuscleToneTypeChanged?.Invoke(MuscleToneType);
            m.LimpHeadChangedFromServer += (s, a) => IsHeadLimpActiveChanged?.Invoke(IsHeadLimpActive);
            m.HeadSeizuresChangedFromServer += (s, a) => IsHeadSeizureActiveChanged?.Invoke(IsHeadSeizureActive);
            m.EyeSeizuresChangedFromServer += (s, a) => IsEyeSeizureActiveChanged?.Invoke(IsEyeSeizureActive);
        }

        public void TriggerEventsWithInitialState()
        {
            SeizureIntensityPercentChanged?.Invoke(SeizureIntensityPercent);
            ConvulsionTypeChanged?.Invoke(ConvulsionType);
            TorsoMotionPercentChanged?.Invoke(TorsoMotionPercent);
            MuscleToneTypeChanged?.Invoke(MuscleToneType);
            IsHeadLimpActiveChanged?.Invoke(IsHeadLimpActive);
            IsHeadSeizureActiveChanged?.Invoke(IsHeadSeizureActive);
            IsEyeSeizureActiveChanged?.Invoke(IsEyeSeizureActive);
        }

        public int SeizureIntensityPercent => CirculationModel.Get().CurrentSeizureIntensity_Percent;
        public ConvulsionTypeEnum ConvulsionType => ConvulsionTypeEnumFromString(CirculationModel.Get().CurrentConvulsionType);
        public int TorsoMotionPercent => CirculationModel.Get().TorsoMotionValue;
        public MuscleToneTypeEnum MuscleToneType => MuscleToneTypeEnumFromString(CirculationModel.Get().CurrentMuscleToneValue);
        public bool IsHeadLimpActive => CirculationModel.Get().CurrentLimpHeadValue;
        public bool IsHeadSeizureActive => CirculationModel.Get().CurrentHeadSeizuresValue;
        public bool IsEyeSeizureActive => CirculationModel.Get().CurrentEyeSeizuresValue;

        public void SetSeizureIntensityPercent(int value) { CirculationModel.Get().CurrentSeizureIntensity_Percent = value; }
        public void SetConvulsionType(ConvulsionTypeEnum value) { CirculationModel.Get().CurrentConvulsionType = ConvulsionTypeEnumToString(value); }
        public void SetTorsoMotionPercent(int value) { CirculationModel.Get().TorsoMotionValue = value; }
        public void SetMuscleToneType(MuscleToneTypeEnum value) { CirculationModel.Get().CurrentMuscleToneValue = MuscleToneTypeEnumToString(value); }
        public void SetIsHeadLimpActive(bool value) { CirculationModel.Get().CurrentLimpHeadValue = value; }
        public void SetIsHeadSeizureActive(bool value) { CirculationModel.Get().CurrentHeadSeizuresValue = value; }
        public void SetIsEyeSeizureActive(bool value) { CirculationModel.Get().CurrentEyeSeizuresValue = value; }

        /// <summary>What the manikin supports, as 016's capabilities model answers it for the convulsion responses.</summary>
        public static IEnumerable<KeyValuePair<string, ConvulsionTypeEnum>> GetSupportedConvulsionTypes(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.ConvulsionType, manikin).Select(c => new KeyValuePair<string, ConvulsionTypeEnum>(c, ConvulsionTypeEnumFromString(c))).ToList();
        }

        public static IEnumerable<KeyValuePair<string, int>> GetSupportedTorsoMotionValues(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.SeizureTorsoMotion, out _, manikin).GetChoices().Select(c => new KeyValuePair<string, int>(c.Name, int.Parse(c.Value))).ToList();
        }

        public static IEnumerable<KeyValuePair<string, MuscleToneTypeEnum>> GetSupportedMuscleToneTypes(ManikinNameEnum manikin)
        {
            return ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.MuscleToneType, out _, manikin).GetChoices().Select(c => new KeyValuePair<string, MuscleToneTypeEnum>(c.Name, MuscleToneTypeEnumFromString(c.Value))).ToList();
        }

        public static bool GetIsLimpHeadAvailable(ManikinNameEnum manikin) { return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.SeizureLimpHead, manikin); }
        public static bool GetIsHeadSeizureAvailable(ManikinNameEnum manikin) { return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.SeizureHeadSeizure, manikin); }
        public static bool GetIsEyeSeizureAvailable(ManikinNameEnum manikin) { return ManikinCapabilitiesModel.get().GetEnumChoices(typeof(EyeBlinkRateEnum), AllResponsesEnum.EyeBlinkRate, manikin).Contains(EyeBlinkRateEnum.Seizure); }
        public static bool GetIsSeizureIntensityAvailable(ManikinNameEnum manikin) { return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.SeizureIntensity_Percent, manikin); }
        public static Tuple<int, int> GetSeizureIntensityRange(ManikinNameEnum manikin)
        {
            var range = ManikinCapabilitiesModel.get().GetRange(AllResponsesEnum.SeizureIntensity_Percent, PlatformNameEnum.Unknown, manikin);
            return Tuple.Create((int)range.Min, (int)range.Max);
        }
    }
}
