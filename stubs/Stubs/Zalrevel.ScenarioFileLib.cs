// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding), CTG pattern classes only.
// Working replacement (logic): CtgPatterns, CtgPatternType, CtgPhase and CtgParam read and write their XML
// with FromXml/ToXml, and a written object reads back the same. Layout:
//   <CtgPatterns><Pattern Id=".." Type="FHR"><Description>..</Description><Param Id=".." Value=".."/>
//     <Phase MinDuration="30" MaxDuration="60"><Param Id="FhrBaseline" Value="140"/></Phase></Pattern></CtgPatterns>
// Also (FensaRel): the Enumerations class
// FensaRel uses, and the view-item types its root Extensions read.
// Working replacement (logic): the string form of each enum value is its name, which is the name the code
// mirrors; FromString parses it back (unknown text gives the first value). The view-item types hold data only.
// Stand-in for Zalrevel.ScenarioFileLib, the maker's scenario file library.
// Working replacement (logic): the response enumeration with its id conversions and the set-type enumeration,
// as far as 003, 004 and 016 call them. Other parts add their members to this partial class.
// For 014: the XML binding (with XmlSerializer) of the scenario's event views down to their single-value
// responses, and ScenarioInfo with its vital signs; elements the binding does not know are kept when a
// file is read and written again.
// Stand-in for Zalrevel.ScenarioFileLib (more of its Enumerations): the string forms of the convulsion and muscle
// tone enums. Working replacement (logic): as for the other enums, the string form is the value's name.
// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding): the events-view types that
// FensaRel's events panel (EventViews/) reads. Working replacement (logic): XML data classes bound with
// XmlSerializer; an optional attribute is IsValidX when it was read or set. Layout:
//   <EventView><Categories><Category Key="0" ColorIndex=".." IconId=".."><DisplayName>..</DisplayName>
//     <ViewItems><DisplayName>..</DisplayName><ViewItem><BoolEvent Id=".." Key="1" Alias=".."/></ViewItem>
//     </ViewItems></Category></Categories></EventView>
// Stand-in for Zalrevel.ScenarioFileLib (the maker's scenario-file data binding): the types FensaRel's
// session and scenario panes read. Working replacement (logic): XML data classes bound with
// XmlSerializer; Zalrevel.ScenarioFile.ClassFactory creates them from a package's XML text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public enum CtgPatternEnum { Combined, FHR, BV, UA }
    }

    public class CtgParam
    {
        public string Id { get; set; }
        public string PrimitiveValue { get; set; }

        internal XElement ToElement()
        {
            return new XElement("Param", new XAttribute("Id", Id ?? ""), new XAttribute("Value", PrimitiveValue ?? ""));
        }

        internal void Read(XElement e)
        {
            Id = (string)e.Attribute("Id");
            PrimitiveValue = (string)e.Attribute("Value");
        }
    }

    public class CtgPhase
    {
        public int MinDuration { get; set; }
        public int MaxDuration { get; set; }
        public List<CtgParam> ParamCol { get; } = new List<CtgParam>();

        public string ToXml() { return ToElement().ToString(); }

        internal XElement ToElement()
        {
            return new XElement("Phase",
                new XAttribute("MinDuration", MinDuration.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("MaxDuration", MaxDuration.ToString(CultureInfo.InvariantCulture)),
                ParamCol.Select(p => p.ToElement()));
        }

        internal void Read(XElement e)
        {
            MinDuration = int.Parse((string)e.Attribute("MinDuration") ?? "0", CultureInfo.InvariantCulture);
            MaxDuration = int.Parse((string)e.Attribute("MaxDuration") ?? "0", CultureInfo.InvariantCulture);
            ParamCol.Clear();
            foreach (var p in e.Elements("Param"))
            {
                var param = new CtgParam();
                param.Read(p);
                ParamCol.Add(param);
            }
        }
    }

    public class CtgPatternType
    {
        readonly string _elementName;

        public CtgPatternType() : this("Pattern") { }
        public CtgPatternType(string elementName) { _elementName = elementName; }

        public string Id { get; set; }
        public string Description { get; set; }
        public bool IsValidDescription { get; set; }
        public Enumerations.CtgPatternEnum Type { get; set; }
        public List<CtgParam> ParamCol { get; } = new List<CtgParam>();
        public List<CtgPhase> PhaseCol { get; } = new List<CtgPhase>();

        public string ToXml() { return ToElement().ToString(); }
        public void FromXml(string xml) { Read(XElement.Parse(xml)); }

        internal XElement ToElement()
        {
            return new XElement(_elementName,
                new XAttribute("Id", Id ?? ""),
                new XAttribute("Type", Type.ToString()),
                IsValidDescription ? new XElement("Description", Description ?? "") : null,
                ParamCol.Select(p => p.ToElement()),
                PhaseCol.Select(p => p.ToElement()));
        }

        internal void Read(XElement e)
        {
            Id = (string)e.Attribute("Id");
            string type = (string)e.Attribute("Type");
            Type = type == null ? default(Enumerations.CtgPatternEnum)
                : (Enumerations.CtgPatternEnum)Enum.Parse(typeof(Enumerations.CtgPatternEnum), type);
            var description = e.Element("Description");
            IsValidDescription = description != null;
            Description = description?.Value;
            ParamCol.Clear();
            foreach (var p in e.Elements("Param"))
            {
                var param = new CtgParam();
                param.Read(p);
                ParamCol.Add(param);
            }
            PhaseCol.Clear();
            foreach (var p in e.Elements("Phase"))
            {
                var phase = new CtgPhase();
                phase.Read(p);
                PhaseCol.Add(phase);
            }
        }
    }

    public class CtgPatterns
    {
        public List<CtgPatternType> PatternCol { get; } = new List<CtgPatternType>();

        public string ToXml()
        {
            return new XElement("CtgPatterns", PatternCol.Select(p => p.ToElement())).ToString();
        }

        public void FromXml(string xml)
        {
            PatternCol.Clear();
            foreach (var e in XElement.Parse(xml).Elements())
            {
                var pattern = new CtgPatternType(e.Name.LocalName);
                pattern.Read(e);
                PatternCol.Add(pattern);
            }
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public static string SetTypeEnumToString(SetTypeEnum value) => value.ToString();

        private static T Parse<T>(string text) where T : struct
        {
            T value;
            return Enum.TryParse(text, out value) ? value : default(T);
        }




        // The callers read the number as strength (slider position 4 - value, the stronger pulse the higher
        // number): None the default, then Absent to Pounding; ABSENT, the weakest, below None.
        public enum PulseEnum
        {
            ABSENT = -1,
            None,
            Absent,
            Weak,
            Normal,
            Pounding,
        }

        public static string PulseEnumToString(PulseEnum value) => value.ToString();

        public static PulseEnum PulseEnumFromString(string text) => Parse<PulseEnum>(text);

        public enum FetalPresentationEnum
        {
            None,
            Anterior,
            BREECH,
            Breech,
            CEPHALIC,
            Cephalic,
            Face_Up,
            MentoPosterior,
            NO_PRESENTATION,
            OccuputFrontLeft,
            Posterior,
            TransverseTurnedCephalic,
            UNSET,
            Unknown,
            Vertex,
        }

        public static string FetalPresentationEnumToString(FetalPresentationEnum value) => value.ToString();

        public static FetalPresentationEnum FetalPresentationEnumFromString(string text) => Parse<FetalPresentationEnum>(text);

        public enum PneumothoraxEnum
        {
            Normal,
            Simple,
            Tension,
            TensionPneumothorax,
        }

        public static string PneumothoraxEnumToString(PneumothoraxEnum value) => value.ToString();

        public enum ContractionPhaseEnum
        {
            Contracted,
            Contracting,
            Relaxed,
            Relaxing,
            Starting,
        }

        // The simulator's contraction-phase strings are upper case ("RELAXING"), as FensaRel's obstetrics code compares them.
        public static string ContractionPhaseEnumToString(ContractionPhaseEnum value) => value.ToString().ToUpperInvariant();

        public static ContractionPhaseEnum ContractionPhaseEnumFromString(string text) => Enum.TryParse(text, true, out ContractionPhaseEnum value) ? value : default(ContractionPhaseEnum);

        public enum TrendCurveEnum
        {
            Linear,
            THERMistor_DeltaT_Curve_0,
        }

        public static string TrendCurveEnumToString(TrendCurveEnum value) => value.ToString();

        public static TrendCurveEnum TrendCurveEnumFromString(string text) => Parse<TrendCurveEnum>(text);

        public enum UrineFlowEnum
        {
            None,
            DISABLED,
            ENABLED,
            Null,
        }

        public static string UrineFlowEnumToString(UrineFlowEnum value) => value.ToString();

        public enum MuscleToneTypeEnum
        {
            Flaccid,
        }

        public static MuscleToneTypeEnum MuscleToneTypeEnumFromString(string text) => Parse<MuscleToneTypeEnum>(text);

        public enum ConvulsionTypeEnum
        {
            None,
        }

        public static ConvulsionTypeEnum ConvulsionTypeEnumFromString(string text) => Parse<ConvulsionTypeEnum>(text);

        public enum FetalPositionEnum
        {
            None,
            BACKWARD_OBLIQUE_ANTERIOR_RIGHT,
            Normal,
            OA,
            OP,
            Occipital_Anterior,
        }

        public static string FetalPositionEnumToString(FetalPositionEnum value) => value.ToString();

        public static FetalPositionEnum FetalPositionEnumFromString(string text) => Parse<FetalPositionEnum>(text);

        public enum UterusMassageResponseEnum
        {
            NoContraction,
            UTERUS_SOFTEN,
        }

        public static string UterusMassageResponseEnumToString(UterusMassageResponseEnum value) => value.ToString();

        public static UterusMassageResponseEnum UterusMassageResponseEnumFromString(string text) => Parse<UterusMassageResponseEnum>(text);

        public enum BleedingTypeEnum
        {
            BLEEDING_TYPE_ARTERIAL,
            BLEEDING_TYPE_VENOUS,
        }

        public static string BleedingTypeEnumToString(BleedingTypeEnum value) => value.ToString();

        public enum BasicRhythmEnum
        {
            Unknown,
            ASYSTOLE,
        }

        public static string BasicRhythmEnumToString(BasicRhythmEnum value) => value.ToString();


        public enum DoseAdjustEnum
        {
            Dose,
            Rate,
        }

        public enum EyelidStatusEnum
        {
            EYELIDS_STATUS_DEFAULT,
            EYELIDS_STATUS_TWITCH,
        }

        public static string EyelidStatusEnumToString(EyelidStatusEnum value) => value.ToString();



        public enum EyeBlinkRateEnum
        {
            Seizure,
        }

        public enum CompositeTypeEnum
        {
            Zalrevel_ScenarioFileLib_Items_Composite,
            Zalrevel_ScenarioFileLib_Items_Cpr,
        }

        public enum YesNoMaybeEnum
        {
            YES,
        }

        public static string YesNoMaybeEnumToString(YesNoMaybeEnum value) => value.ToString();

        public enum ExtraSystoleEnum
        {
            Standard,
        }

        public static string ExtraSystoleEnumToString(ExtraSystoleEnum value) => value.ToString();

        public enum CtgPatternTypeEnum
        {
            Custom,
        }

        public enum BirthingPositionEnum
        {
            None,
        }

        public static string BirthingPositionEnumToString(BirthingPositionEnum value) => value.ToString();
    }

    /// <summary>An event item of an events view: its id and key.</summary>
    public partial interface IViewItemType
    {
        string Id { get; set; }
        uint Key { get; set; }
    }

    /// <summary>The event raised when a value event is unset.</summary>
    public partial class UnsetEventType : IViewItemType
    {
        public string Id { get; set; }
        public uint Key { get; set; }
        public bool ShowMainEvent { get; set; }
    }

    /// <summary>An event item that carries a value.</summary>
    public interface IValueEventType : IViewItemType
    {
        UnsetEventType UnsetEvent { get; set; }
    }

    public partial class ViewItemType : IViewItemType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public uint Key { get; set; }
    }

    public class ValueEventType : ViewItemType, IValueEventType
    {
        public UnsetEventType UnsetEvent { get; set; }
    }

    public partial class BoolEventType : ValueEventType { }
    public partial class IntEventType : ValueEventType { }
    public partial class DoubleEventType : ValueEventType { }
    public partial class EnumEventType : ValueEventType { }
    public partial class StringEventType : ValueEventType { }
    public partial class EventType : ViewItemType { }
    public partial class DrugEventType : ViewItemType { }
    public partial class CompositeViewItemType : ViewItemType { }

    /// <summary>One item of an events view: exactly one of its choices is set.</summary>
    public partial class AnyViewItemType
    {
        public BoolEventType BoolEvent { get; set; }
        public IntEventType IntEvent { get; set; }
        public DoubleEventType DoubleEvent { get; set; }
        public EnumEventType EnumEvent { get; set; }
        public StringEventType StringEvent { get; set; }
        public CompositeViewItemType CompositeViewItem { get; set; }
        [XmlElement("Event")] public EventType event_ { get; set; }
        public DrugEventType DrugEvent { get; set; }

        /// <summary>The name of the choice that is set.</summary>
        public string ChoiceSelectedElement
        {
            get
            {
                if (BoolEvent != null) return "BoolEvent";
                if (IntEvent != null) return "IntEvent";
                if (DoubleEvent != null) return "DoubleEvent";
                if (EnumEvent != null) return "EnumEvent";
                if (StringEvent != null) return "StringEvent";
                if (CompositeViewItem != null) return "CompositeViewItem";
                if (event_ != null) return "event_";
                if (DrugEvent != null) return "DrugEvent";
                return "";
            }
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        /// <summary>
        /// Responses by name. A member whose document id differs from its name carries the id in XmlEnum;
        /// Unknown stands for an id that has no member.
        /// </summary>
        public enum AllResponsesEnum
        {
            Unknown,
            // Responses the instructor program's circulation and fluids panes ask the capabilities for (012).
            Bleeding_Lower, Bleeding_Upper, Bloody_Froth, Ears, EarsFluid, Eyes, EyesFluid, FontanellesEnable, FrothPara,
            Mouth, MouthFluid, Nose, NoseFluid, Pulse_Abdominal, Pulse_Brachial_Left, Pulse_Carotid_Left, Pulse_Dorsalis_Left,
            Pulse_Femoral_Left, Pulse_Radial_Left, SecretionsFlowPara, SweatPara, Sweating,
            [XmlEnum("Zalrevel.Response.Ecg.Rhythm")] Zalrevel_Response_Ecg_Rhythm,
            [XmlEnum("Zalrevel.Response.Ecg.IsAgonal")] Zalrevel_Response_Ecg_IsAgonal,
            [XmlEnum("Zalrevel.Response.Pregnant.DeliverInXContractions")] ZalrevelResponsePregnantDeliverInXContractions,
            AIRWAY_STATUS_CERVICAL_INJURY,
            AIRWAY_STATUS_FOREIGN_BODY,
            AIRWAY_STATUS_LARYNGOSPASM,
            AIRWAY_STATUS_PHARYNGEAL_RELAXED,
            AIRWAY_STATUS_PNEUMOTHORAX_LEFT,
            AIRWAY_STATUS_PNEUMOTHORAX_RIGHT,
            AIRWAY_STATUS_STOMA,
            AIRWAY_STATUS_TONGUE_OEDEMA,
            AIRWAY_STATUS_TRISMUS,
            AirFlowBlocked,
            AirFlowBlockedByLarynx,
            AirwayResistance,
            BLEEDING_ENABLED_FOUR,
            BLEEDING_ENABLED_TWO,
            BLEEDING_FACTOR_FOUR,
            BLEEDING_FACTOR_TWO,
            BLEEDING_LOCATION_FOUR,
            BLEEDING_LOCATION_TWO,
            BOGGY_UTERUS_ENABLED,
            BirthingPosition,
            Bleeding,
            BleedingFlowLowerPortUnit,
            BleedingFlowUpperPortUnit,
            BleedingFlow_UnitsPerMinute,
            BleedingLowerPort,
            BleedingLowerPortEnabled,
            BleedingLowerPortEnumValue,
            BleedingLowerPortIsEnabled,
            BleedingLowerPort_UnitsPerMinute,
            BleedingUpperPort,
            BleedingUpperPortEnabled,
            BleedingUpperPortEnumValue,
            BleedingUpperPortIsEnabled,
            BloodLoss,
            BrachialisPulseLeftArm,
            BreachSkullEnableDisable,
            BreathOk,
            BreathingDeep,
            BreathingGasping,
            BreathingNoNormal,
            BreathingNormal,
            BreathingNotAtAll,
            BreathingOff,
            BreathingOn,
            BreathingRate,
            BreathingShallow,
            CAPILLARY_REFILL_COMBINED,
            CAPILLARY_REFILL_LEFT_HAND,
            CPR_FEEDBACK,
            CTG,
            CTGBraxtonHicksPattern,
            CTGFetalMovementPattern,
            CTGTocoTime,
            CTGUADuration,
            CTGUAInterval,
            CTGVEStatus,
            CTGVEdilatation,
            CTGVEeffacement,
            CTG_1_PRESET,
            CTG_BF_PresetName,
            CTG_FHR_BaseId,
            CTG_FHR_PresetName,
            CTG_HISTORY_LENGTH_IN_MINUTES,
            CTG_UAId,
            CapillaryRefillTime,
            CapillaryRefillTimeLeftHand,
            CapillaryRefillTimeLeftHand_Seconds,
            CapillaryRefillTimeSternum,
            CapillaryRefillTimeSternum_Seconds,
            CarotidPulse,
            Chest_Auscultation_Bowel_PresetName,
            Chest_Auscultation_Heart_PresetName,
            Chest_Auscultation_LungLeft_TypePreset,
            Chest_Auscultation_LungRight_TypePreset,
            Compliance,
            ContinuousPushing,
            ContractionPhase,
            ConvulsionType,
            DG2_BLEEDING_AMOUNT_1000_ML,
            DM2_TARGET_FETAL_PRESENTATION,
            DM3_TARGET_FETAL_POSITION,
            DM6_IS_AUTH_DELIVERING,
            DefibBlocked,
            DefibBlockedNoRelease,
            DefibShock,
            DeliverInXContractions,
            ENLARGED_LIVER,
            EnlargedLiver,
            EyeBlinkRate,
            EyesEnableDisable,
            FalseCPR,
            Feature_AirwayClosed,
            Feature_FillAir,
            Feature_ReleaseAir,
            Feature_ResusciAnneStomach,
            Feature_TracheostomyOpening,
            FemoralisPulseLeftLeg,
            FemoralisPulseRightLeg,
            FetalPosition,
            FetalPresentation,
            FetalRotation,
            FetalStation,
            FontanelleBulge,
            FontanelleFull,
            FroghJuiceGeneratesFrothEnableDisable,
            HeartArrythmia,
            HeartArrythmiaRate,
            HeartBlockI,
            HeartBlockII,
            HeartBlockIII,
            HeartForced80Pulse,
            HeartIschemiaII,
            HeartIschemiaIICenter,
            HeartIschemiaIILeft,
            HeartIschemiaIIRight,
            HeartOnOff,
            HeartRate,
            HeartSinus,
            HeartStopped,
            HeartStoppedConfirmed,
            IntentionalRetraction,
            IsDelivering,
            Laryngospasm_Percent,
            LiverEnlarged_Flag,
            MandibularFontanelle_FullFlag,
            MotionValue,
            MuscleToneType,
            NibpDown,
            NibpPanadol,
            NibpUp,
            NoseAndEarsEnableDisable,
            NumberOfComplainerActivate,
            NumberOfComplainerDecrement,
            NumberOfComplainerIncrement,
            NumberOfComplainerReset,
            NumberOfComplainerSet,
            NumberOfComplainerShock,
            Oesophagus,
            OralEnableDisable,
            PULSE_QUALITY_BRACHIAL_LEFT,
            PULSE_QUALITY_BRACHIAL_RIGHT,
            PULSE_QUALITY_CENTRAL,
            PULSE_QUALITY_FEMORAL,
            PULSE_QUALITY_NECK,
            PULSE_QUALITY_PEDAL_LEFT,
            PULSE_QUALITY_PEDAL_RIGHT,
            PULSE_QUALITY_POPLITEAL_LEFT,
            PULSE_QUALITY_POPLITEAL_RIGHT,
            PULSE_QUALITY_RADIAL_LEFT,
            PULSE_QUALITY_RADIAL_RIGHT,
            PULSE_QUALITY_UMBILICAL_CORD,
            PULSE_RULES_ENABLED,
            PULSE_TARGET_CENTRAL,
            PULSE_TARGET_FEMORAL,
            PULSE_TARGET_LEFT_ARM,
            PULSE_TARGET_LEFT_FOOT,
            PULSE_TARGET_LEFT_HAND,
            PULSE_TARGET_LEFT_LEG,
            PULSE_TARGET_NECK,
            PULSE_TARGET_RIGHT_ARM,
            PULSE_TARGET_RIGHT_FOOT,
            PULSE_TARGET_RIGHT_HAND,
            PULSE_TARGET_RIGHT_LEG,
            PULSE_TARGET_UMBILICAL,
            PULSE_VALUE_CENTRAL,
            PULSE_VALUE_FEMORAL,
            PULSE_VALUE_LEFT_ARM,
            PULSE_VALUE_LEFT_FOOT,
            PULSE_VALUE_LEFT_HAND,
            PULSE_VALUE_LEFT_LEG,
            PULSE_VALUE_NECK,
            PULSE_VALUE_RIGHT_ARM,
            PULSE_VALUE_RIGHT_FOOT,
            PULSE_VALUE_RIGHT_HAND,
            PULSE_VALUE_RIGHT_LEG,
            PULSE_VALUE_UMBILICAL,
            PauseDelivering,
            PauseIsDelivering,
            PneumothoraxLeft,
            PneumothoraxRight,
            PosteriorTibialPulseLeftLeg,
            PosteriorTibialPulseRightLeg,
            ProvideCPRFeedbackScreenForAClient,
            PulseCentral_GroupPulses,
            PulseDeactivate,
            PulseFemoral_GroupPulses,
            PulseLeftArm_GroupPulses,
            PulseLeftFoot_GroupPulses,
            PulseLeftHand_GroupPulses,
            PulseLeftLeg_GroupPulses,
            PulseNeck_GroupPulses,
            PulseRightArm_GroupPulses,
            PulseRightFoot_GroupPulses,
            PulseRightHand_GroupPulses,
            PulseRightLeg_GroupPulses,
            PulseUmbilicalVein_GroupPulses,
            PulseValueCentralCarotid,
            PulseValueCentralHeart,
            PulseValueCentralRadial,
            PulseValueLeftArmLeftHand,
            PulseValueLeftArmWrist,
            PulseValueLeftLegAnkle,
            PulseValueLeftLegLeftFoot,
            PulseValueRightArmRightHand,
            PulseValueRightArmWrist,
            PulseValueRightLegAnkle,
            PulseValueRightLegRightFoot,
            PulseValueUmbilical,
            PupilConstriction,
            PupilDilation,
            PupilFlutter,
            PupilGasp,
            PupilNormalization,
            Pushing,
            R_Baby_Ctg,
            RadialisPulseLeftArm,
            RadialisPulseRightArm,
            Resistance,
            RespBreathingPattern,
            RespCO2Exhalation,
            RespChestRiseFeedback,
            RespComp,
            RespLungRecruitment,
            Response_Airway_ExtraSystole,
            Response_Airway_Pulses,
            Response_Bp_DbpBoth_BpUnit,
            Response_Bp_SbpBoth_BpUnit,
            Response_Cpr_Stacking,
            Response_Defibrillation_EnergyThreshold,
            Response_Ecg_HeartRateUnit,
            Response_Ecg_HeartRate_bpm,
            Response_Icp_LeftIcp,
            Response_Icp_Minimum,
            Response_Icp_RightIcp,
            Response_Lung_CprPhysiology,
            Response_Pap_DiaBoth_Value,
            Response_Pap_SysBoth_Value,
            Response_Tof_FirstBoth,
            Response_Tof_SecondBoth,
            SILENCE_PULSES_ENABLED,
            SIM_ASSISTEDDELIVERY,
            SIM_CONTINUOUSPUSHING,
            SIM_CONTRACTIONPHASE,
            SIM_CTGUADURATION,
            SIM_CTGUAINTENSITY,
            SIM_CTGUAINTERVAL,
            SIM_DELIVERINXCONTRACTIONS,
            SIM_FETALPOSITION,
            SIM_FETALPRESENTATION,
            SIM_ISDELIVERING,
            SIM_PAUSEDELIVERING,
            SIM_SHOULDERDYSTOCIA,
            SecretionEars,
            SecretionEyes,
            SecretionFroth,
            SecretionMouth,
            SecretionNose,
            SecretionSweat,
            SecretionsEnableDisable,
            SeizureHeadSeizure,
            SeizureIntensity_Percent,
            SeizureLimpHead,
            SeizureTorsoMotion,
            ShockNoRhythm,
            ShockSinus,
            ShockStop,
            ShoulderDystocia,
            SilentPulses,
            SkinSecretionFroth,
            SkinSecretionMouth,
            SkinSecretionNose,
            SkinSecretionPupilLeft,
            SkinSecretionPupilRight,
            SkinSecretionStomacKub1,
            SkinSecretionStomacKub2,
            SpO2LowLimit,
            SpO2Normal,
            SpO2Value,
            SpO2ValueFree,
            SweatingEnableDisable,
            TcpFormMainFetalPresentationCOMBO,
            TransitionBreathing,
            TransitionHeart,
            TransitionNibp,
            TransitionNumberOfComplainer,
            TransitionPupil,
            TransitionSpO2,
            UI_BIRTH_FORCE_PUSH,
            UI_DELIVERY_CLAMP_LOCKED,
            UTERINE_PRESSURE_ENABLED,
            UrineFlow,
            UrineFlowNoneNormalHigh,
            UrineFlowType,
            Uterus,
            UterusBleedingLowerPortRate,
            UterusBleedingRateMlPerMinute,
            UterusMassageResponse,
            UterusTone,
            VideoChoice,
            ZalrevelResponsePregnantContractionPause,
            Zalrevel_Response_N20_EtBoth,
            Zalrevel_Response_N2O_InspBoth,
            Zalrevel_Response_O2_EtBoth,
            Zalrevel_Response_O2_InspBoth,
            Zalrevel_Response_RemoveFilter_Compressions,
            Zalrevel_Response_RemoveFilter_Ventilations,
            Zalrevel_Response_Temp_Both,
            Zalrevel_Response_Temp_BothUnit,
            Zalrevel_Response_Temp_TempBodyMax,
            Zalrevel_Response_Temp_TempBodyMin,
            Zalrevel_Response_Temp_TempRoomMax,
            Zalrevel_Response_Temp_TempRoomMin,
            Zalrevel_Response_Ultrasound_Endtidal_PCO2,
            Zalrevel_Response_Ultrasound_Routine_PCO2,
            Zalrevel_Response_UterusMassageResponse,
            Zalrevel_Response_UterusTone,
            ecg_Pulses_Central,
            ecg_Pulses_Femoral,
            ecg_Pulses_LeftArm,
            ecg_Pulses_LeftFoot,
            ecg_Pulses_LeftHand,
            ecg_Pulses_LeftLeg,
            ecg_Pulses_Neck,
            ecg_Pulses_RightArm,
            ecg_Pulses_RightFoot,
            ecg_Pulses_RightHand,
            ecg_Pulses_RightLeg,
            ecg_Pulses_Umbilical,
            _HIDDEN_MUTED_VAL,
        }

        /// <summary>How a scenario sets a response.</summary>
        public enum SetTypeEnum
        {
            WriteProtect,
        }

        /// <summary>The member whose id (or name) is the given string; Unknown for any other string.</summary>
        public static AllResponsesEnum AllResponsesEnumFromString(string id)
        {
            foreach (FieldInfo field in typeof(AllResponsesEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var xmlEnum = field.GetCustomAttribute<XmlEnumAttribute>();
                if (id == (xmlEnum != null ? xmlEnum.Name : field.Name))
                {
                    return (AllResponsesEnum)field.GetValue(null);
                }
            }
            return AllResponsesEnum.Unknown;
        }

        public static string AllResponsesEnumToString(AllResponsesEnum value)
        {
            FieldInfo field = typeof(AllResponsesEnum).GetField(value.ToString());
            var xmlEnum = field?.GetCustomAttribute<XmlEnumAttribute>();
            return xmlEnum != null ? xmlEnum.Name : value.ToString();
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public partial class SingleValueResponseType
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Value { get; set; }

        public object Clone()
        {
            return new SingleValueResponseType { Id = Id, Value = Value };
        }
    }

    public class SingleValueResponsesType
    {
        [XmlElement("SingleValueResponse")]
        public List<SingleValueResponseType> SingleValueResponseCol { get; set; } = new List<SingleValueResponseType>();
    }

    public class ResponsesType
    {
        public SingleValueResponsesType SingleValueResponses { get; set; }
    }

    public class EntryResponseType
    {
        public ResponsesType Responses { get; set; }
    }

    public partial class ExecutionElementType
    {
        [XmlAttribute] public int StorageId { get; set; }
        public EntryResponseType EntryResponse { get; set; }
    }

    public class FramesType
    {
        [XmlElement("ExecutionElement")]
        public List<ExecutionElementType> ExecutionElementCol { get; set; } = new List<ExecutionElementType>();
    }

    public partial class EventViewType
    {
        public FramesType Frames { get; set; }
    }

    public class EventViewsType
    {
        [XmlElement("EventView")]
        public List<EventViewType> EventViewCol { get; set; } = new List<EventViewType>();
    }

    [XmlRoot("Scenario")]
    public class ScenarioFile
    {
        public EventViewsType EventViews { get; set; }
        [XmlAnyElement] public XmlElement[] Other { get; set; }

        public void FromXmlFile(string path)
        {
            ScenarioFile read = XmlBinding.Read<ScenarioFile>(path);
            EventViews = read.EventViews;
            Other = read.Other;
        }
    }

    [XmlRoot("ScenarioInfo")]
    public partial class ScenarioInfo
    {
        public SingleValueResponsesType VitalSigns { get; set; }
        [XmlAnyElement] public XmlElement[] Other { get; set; }

        public void FromXmlFile(string path)
        {
            ScenarioInfo read = XmlBinding.Read<ScenarioInfo>(path);
            VitalSigns = read.VitalSigns;
            Other = read.Other;
        }

        public void ToXmlFile(string path)
        {
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(ScenarioInfo)).Serialize(writer, this);
        }
    }

    internal static class XmlBinding
    {
        internal static T Read<T>(string path)
        {
            using (var reader = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public static string ConvulsionTypeEnumToString(ConvulsionTypeEnum value) => value.ToString();

        public static string MuscleToneTypeEnumToString(MuscleToneTypeEnum value) => value.ToString();
    }
}

namespace Zalrevel.ScenarioFileLib
{
    internal static class EventsXml
    {
        internal static T Read<T>(string xml, string root)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(root)).Deserialize(reader);
        }

        internal static string Write(object value, string root)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var writer = new StringWriter())
            {
                using (var xw = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    new XmlSerializer(value.GetType(), new XmlRootAttribute(root)).Serialize(xw, value, ns);
                return writer.ToString();
            }
        }
    }

    public class InstructorPropertiesType
    {
        [XmlAttribute] public string EventInfo { get; set; }
        public bool IsValidEventInfo => EventInfo != null;
        [XmlAttribute] public uint Count { get; set; }
        [XmlIgnore] public bool CountSpecified { get; set; }
        public bool IsValidCount => CountSpecified;
        [XmlAttribute] public uint HideWhenTimeInView_Seconds { get; set; }
        [XmlIgnore] public bool HideWhenTimeInView_SecondsSpecified { get; set; }
        public bool IsValidHideWhenTimeInView_Seconds => HideWhenTimeInView_SecondsSpecified;
        [XmlAttribute] public bool Critical { get; set; }
        [XmlIgnore] public bool CriticalSpecified { get; set; }
        public bool IsValidCritical => CriticalSpecified;
        [XmlAttribute] public bool Trigger { get; set; }
        [XmlIgnore] public bool TriggerSpecified { get; set; }
        public bool IsValidTrigger => TriggerSpecified;
        [XmlAttribute] public bool Highlight { get; set; }
        [XmlIgnore] public bool HighlightSpecified { get; set; }
        public bool IsValidHighlight => HighlightSpecified;
        [XmlAttribute] public bool CanAutoTrigger { get; set; }
        [XmlIgnore] public bool CanAutoTriggerSpecified { get; set; }
        public bool IsValidCanAutoTrigger => CanAutoTriggerSpecified;
        [XmlAttribute] public bool Checkable { get; set; }
        [XmlIgnore] public bool CheckableSpecified { get; set; }
        public bool IsValidCheckable => CheckableSpecified;
        [XmlAttribute("Checked")] public bool checked_ { get; set; }
        [XmlIgnore] public bool checked_Specified { get; set; }
        public bool IsValidChecked => checked_Specified;
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
    }

    public partial interface IViewItemType
    {
        bool IsValidKey { get; }
        string Alias { get; set; }
        bool IsValidAlias { get; }
        string MediaFileName { get; set; }
        bool IsValidMediaFileName { get; }
        int MediaHeight { get; set; }
        bool IsValidMediaHeight { get; }
        int MediaWidth { get; set; }
        bool IsValidMediaWidth { get; }
        InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class UnsetEventType
    {
        public bool IsValidKey => true;
        public string Alias { get; set; }
        public bool IsValidAlias => Alias != null;
        public string MediaFileName { get; set; }
        public bool IsValidMediaFileName => MediaFileName != null;
        public int MediaHeight { get; set; }
        public bool IsValidMediaHeight => MediaHeight != 0;
        public int MediaWidth { get; set; }
        public bool IsValidMediaWidth => MediaWidth != 0;
        public InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class ViewItemType
    {
        public bool IsValidKey => true;
        [XmlAttribute] public string Alias { get; set; }
        public bool IsValidAlias => Alias != null;
        [XmlAttribute] public string MediaFileName { get; set; }
        public bool IsValidMediaFileName => MediaFileName != null;
        [XmlAttribute] public int MediaHeight { get; set; }
        [XmlIgnore] public bool MediaHeightSpecified { get; set; }
        public bool IsValidMediaHeight => MediaHeightSpecified;
        [XmlAttribute] public int MediaWidth { get; set; }
        [XmlIgnore] public bool MediaWidthSpecified { get; set; }
        public bool IsValidMediaWidth => MediaWidthSpecified;
        [XmlAttribute] public bool AllowReportWithoutValue { get; set; }
        [XmlIgnore] public bool AllowReportWithoutValueSpecified { get; set; }
        public bool IsValidAllowReportWithoutValue => AllowReportWithoutValueSpecified;
        [XmlAttribute] public bool ShowAsSimple { get; set; }
        [XmlIgnore] public bool ShowAsSimpleSpecified { get; set; }
        public bool IsValidShowAsSimple => ShowAsSimpleSpecified;
        public TranslatableStringType Explanation { get; set; }
        public InstructorPropertiesType InstructorProperties { get; set; }
    }

    public partial class BoolEventType
    {
        [XmlAttribute] public bool PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
        [XmlAttribute] public bool AutoSetTo { get; set; }
        [XmlIgnore] public bool AutoSetToSpecified { get; set; }
        public bool IsValidAutoSetTo => AutoSetToSpecified;
    }

    public partial class IntEventType
    {
        [XmlAttribute] public string Unit { get; set; }
        public bool IsValidUnit => Unit != null;
        [XmlAttribute] public int MinValue { get; set; }
        [XmlAttribute] public int MaxValue { get; set; }
        [XmlAttribute] public int PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
    }

    public partial class DoubleEventType
    {
        [XmlAttribute] public string Unit { get; set; }
        public bool IsValidUnit => Unit != null;
        [XmlAttribute] public double MinValue { get; set; }
        [XmlAttribute] public double MaxValue { get; set; }
        [XmlAttribute] public double PreselectedValue { get; set; }
        [XmlIgnore] public bool PreselectedValueSpecified { get; set; }
        public bool IsValidPreselectedValue => PreselectedValueSpecified;
    }

    public partial class StringEventType
    {
        [XmlAttribute] public string PreselectedValue { get; set; }
        public bool IsValidPreselectedValue => PreselectedValue != null;
    }

    public class EnumValueType
    {
        [XmlText] public string PrimitiveValue { get; set; }
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        public bool IsValidPreselectInView => PreselectInViewSpecified;
    }

    public partial class EnumEventType
    {
        [XmlAttribute] public bool AllowMultiple { get; set; }
        [XmlIgnore] public bool AllowMultipleSpecified { get; set; }
        public bool IsValidAllowMultiple => AllowMultipleSpecified;
        [XmlElement("EnumValue")] public List<EnumValueType> EnumValueCol { get; set; } = new List<EnumValueType>();
    }

    public partial class CompositeViewItemType
    {
        [XmlAttribute] public Enumerations.CompositeTypeEnum CompositeType { get; set; }
        public ViewItemsType ViewItems { get; set; }
    }

    public class DrugConcentrationType
    {
        [XmlAttribute] public double ConcentrationValue { get; set; }
        [XmlAttribute] public string DividendUnit { get; set; }
        [XmlAttribute] public string DivisorUnit { get; set; }
    }

    public class DrugDoseOrRateType
    {
        [XmlAttribute] public double DefaultValue { get; set; }
        [XmlAttribute] public double MinValue { get; set; }
        [XmlAttribute] public double MaxValue { get; set; }
        [XmlAttribute] public double DisplayDecimals { get; set; }
        [XmlAttribute] public double ConversionFactorToISO { get; set; }
        [XmlAttribute] public bool IsRelativePatientWeight { get; set; }
        [XmlIgnore] public bool IsRelativePatientWeightSpecified { get; set; }
        public bool IsValidIsRelativePatientWeight => IsRelativePatientWeightSpecified;
        [XmlAttribute] public string InfusionRateUnit { get; set; }
        public bool IsValidInfusionRateUnit => InfusionRateUnit != null;
    }

    public class DrugAdminType
    {
        [XmlAttribute] public string RouteEnumId { get; set; }
        [XmlAttribute] public string VSIITmpDisplayName { get; set; }
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        [XmlIgnore] public bool IsValidPreselectInView { get => PreselectInViewSpecified; set => PreselectInViewSpecified = value; }
        [XmlAttribute] public bool StopAdmin { get; set; }
        [XmlIgnore] public bool StopAdminSpecified { get; set; }
        public bool IsValidStopAdmin => StopAdminSpecified;
        [XmlAttribute] public bool ShowPatientWeight { get; set; }
        [XmlIgnore] public bool ShowPatientWeightSpecified { get; set; }
        public bool IsValidShowPatientWeight => ShowPatientWeightSpecified;
        public DrugConcentrationType Concentration { get; set; }
        public DrugDoseOrRateType DoseOrRate { get; set; }
        [XmlElement("AllowAdjusting")] public List<Enumerations.DoseAdjustEnum> AllowAdjustingCol { get; set; } = new List<Enumerations.DoseAdjustEnum>();
    }

    public partial class DrugEventType
    {
        [XmlElement("DrugAdmin")] public List<DrugAdminType> DrugAdminCol { get; set; } = new List<DrugAdminType>();
    }

    public partial class AnyViewItemType
    {
        [XmlAttribute] public bool PreselectInView { get; set; }
        [XmlIgnore] public bool PreselectInViewSpecified { get; set; }
        public bool IsValidPreselectInView => PreselectInViewSpecified;

        public string ToXml() { return EventsXml.Write(this, "ViewItem"); }

        public void FromXml(string xml)
        {
            AnyViewItemType read = EventsXml.Read<AnyViewItemType>(xml, "ViewItem");
            foreach (var p in typeof(AnyViewItemType).GetProperties())
                if (p.CanWrite) p.SetValue(this, p.GetValue(read));
        }
    }

    public class ViewItemsType
    {
        public TranslatableStringType DisplayName { get; set; }
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlElement("ViewItem")] public List<AnyViewItemType> ViewItemCol { get; set; } = new List<AnyViewItemType>();

        public void FromXml(string xml)
        {
            ViewItemsType read = EventsXml.Read<ViewItemsType>(xml, "ViewItems");
            DisplayName = read.DisplayName;
            ColorIndex = read.ColorIndex;
            ColorIndexSpecified = read.ColorIndexSpecified;
            ViewItemCol = read.ViewItemCol;
        }
    }

    public class CategoryType
    {
        public TranslatableStringType DisplayName { get; set; }
        public ReporterRoleIdsType ReporterRoleIds { get; set; }
        [XmlAttribute] public string IconId { get; set; }
        public bool IsValidIconId => IconId != null;
        [XmlAttribute] public uint Key { get; set; }
        [XmlIgnore] public bool KeySpecified { get; set; }
        public bool IsValidKey => KeySpecified;
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlElement("ViewItems")] public List<ViewItemsType> ViewItemsCol { get; set; } = new List<ViewItemsType>();
    }

    public class CategoriesType
    {
        [XmlElement("Category")] public List<CategoryType> CategoryCol { get; set; } = new List<CategoryType>();
    }

    public partial class EventViewType
    {
        public CategoriesType Categories { get; set; }

        public void FromXml(string xml)
        {
            EventViewType read = EventsXml.Read<EventViewType>(xml, "EventView");
            foreach (var p in typeof(EventViewType).GetProperties())
                if (p.CanWrite) p.SetValue(this, p.GetValue(read));
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    /// <summary>A text that the session language translates; its text is the element's content.</summary>
    public class TranslatableStringType
    {
        [XmlText] public string PrimitiveValue { get; set; }
    }

    /// <summary>The patient of a scenario package (the patient file).</summary>
    public partial class ScenarioPatient
    {
        public string Name { get; set; }
        public double Age { get; set; }
        public string AgeUnit { get; set; }
        public double Weight { get; set; }
        public string WeightUnit { get; set; }
        public double Height { get; set; }
        public string HeightUnit { get; set; }
        public string Sex { get; set; }
        public TranslatableStringType LearnerBrief { get; set; }

        public bool ShowAgeInLearnerBrief { get; set; }
        public bool ShowWeightInLearnerBrief { get; set; }
        public bool ShowHeightInLearnerBrief { get; set; }
        public bool ShowSexInLearnerBrief { get; set; }
        public bool ShowNameInLearnerBrief { get; set; }
        public bool ShowPictureInLearnerBrief { get; set; }
        [XmlIgnore] public bool ShowAgeInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowWeightInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowHeightInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowSexInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowNameInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool ShowPictureInLearnerBriefSpecified { get; set; }
        [XmlIgnore] public bool IsValidShowAgeInLearnerBrief => ShowAgeInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowWeightInLearnerBrief => ShowWeightInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowHeightInLearnerBrief => ShowHeightInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowSexInLearnerBrief => ShowSexInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowNameInLearnerBrief => ShowNameInLearnerBriefSpecified;
        [XmlIgnore] public bool IsValidShowPictureInLearnerBrief => ShowPictureInLearnerBriefSpecified;
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public partial class SingleValueResponseType
    {
        /// <summary>The value the response sets (the Value attribute).</summary>
        [XmlIgnore] public string NewValue { get => Value; set => Value = value; }
        [XmlAttribute] public Enumerations.SetTypeEnum SetType { get; set; }
    }

    public class ExitResponseType
    {
        public ResponsesType Responses { get; set; }
    }

    public partial class ExecutionElementType
    {
        public TranslatableStringType DisplayName { get; set; }
        public ExitResponseType ExitResponse { get; set; }
    }

    /// <summary>The execution elements of one handler of an events view.</summary>
    public class HandlerExecutionElementsType
    {
        [XmlElement("ExecutionElement")]
        public System.Collections.Generic.List<ExecutionElementType> ExecutionElementCol { get; set; } = new System.Collections.Generic.List<ExecutionElementType>();
    }

    public class HandlersType
    {
        [XmlElement("Handler")]
        public System.Collections.Generic.List<HandlerExecutionElementsType> HandlerCol { get; set; } = new System.Collections.Generic.List<HandlerExecutionElementsType>();
    }

    public partial class EventViewType
    {
        public TranslatableStringType DisplayName { get; set; }
        public HandlersType Handlers { get; set; }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public class InputDialogButtonsType
    {
        [XmlElement("Text")] public System.Collections.Generic.List<string> TextCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class ReporterRoleIdsType
    {
        [XmlElement("ReporterRoleId")] public System.Collections.Generic.List<uint> ReporterRoleIdCol { get; set; } = new System.Collections.Generic.List<uint>();
    }

    /// <summary>
    /// A dialog the running scenario shows to the instructor (and/or the patient monitor):
    /// <c>&lt;InputDialog DialogName=".." ShowOnInstructorClient="true"&gt;&lt;Title&gt;..&lt;/Title&gt;&lt;Content&gt;..&lt;/Content&gt;
    /// &lt;Buttons&gt;&lt;Text&gt;OK&lt;/Text&gt;&lt;/Buttons&gt;&lt;/InputDialog&gt;</c>.
    /// </summary>
    [XmlRoot("InputDialog")]
    public class InputDialogType
    {
        [XmlAttribute] public string DialogName { get; set; }
        [XmlAttribute] public bool AllowMultipleRegistrators { get; set; }
        [XmlAttribute] public bool ContentIsHtml { get; set; }
        [XmlAttribute] public bool ShowOnPM { get; set; }
        [XmlAttribute] public bool ShowOnInstructorClient { get; set; }
        [XmlAttribute] public bool UseTextInput { get; set; }
        [XmlAttribute] public uint ColorIndex { get; set; }
        [XmlIgnore] public bool ColorIndexSpecified { get; set; }
        [XmlIgnore] public bool IsValidColorIndex => ColorIndexSpecified;
        [XmlAttribute] public string MediaFileName { get; set; }
        [XmlIgnore] public bool IsValidMediaFileName => MediaFileName != null;
        [XmlAttribute] public uint MediaHeight { get; set; }
        [XmlIgnore] public bool MediaHeightSpecified { get; set; }
        [XmlIgnore] public bool IsValidMediaHeight => MediaHeightSpecified;
        [XmlAttribute] public uint MediaWidth { get; set; }
        [XmlIgnore] public bool MediaWidthSpecified { get; set; }
        [XmlIgnore] public bool IsValidMediaWidth => MediaWidthSpecified;
        [XmlAttribute] public bool PauseWhileShown { get; set; }
        [XmlIgnore] public bool PauseWhileShownSpecified { get; set; }
        [XmlIgnore] public bool IsValidPauseWhileShown => PauseWhileShownSpecified;
        public TranslatableStringType Title { get; set; }
        public TranslatableStringType Content { get; set; }
        public InputDialogButtonsType Buttons { get; set; }
        public ReporterRoleIdsType ReporterRoleIds { get; set; }

        public void FromXml(string xml)
        {
            InputDialogType read;
            using (var reader = new System.IO.StringReader(xml))
                read = (InputDialogType)new XmlSerializer(typeof(InputDialogType)).Deserialize(reader);
            foreach (var p in typeof(InputDialogType).GetProperties())
                if (p.CanWrite)
                    p.SetValue(this, p.GetValue(read));
        }
    }
}

namespace Zalrevel.ScenarioFileLib
{
    public class NamesType
    {
        [XmlElement("Name")] public System.Collections.Generic.List<string> NameCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class LearningObjectivesType
    {
        [XmlElement("LearningObjective")] public System.Collections.Generic.List<TranslatableStringType> LearningObjectiveCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class ZalrevelEquipmentType
    {
        [XmlElement("ZalrevelEquipmentNeeded")] public System.Collections.Generic.List<string> ZalrevelEquipmentNeededCol { get; set; } = new System.Collections.Generic.List<string>();
    }

    public class EquipmentCheckListType
    {
        [XmlElement("EquipmentNeeded")] public System.Collections.Generic.List<TranslatableStringType> EquipmentNeededCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class UsedRolesType
    {
        [XmlElement("Role")] public System.Collections.Generic.List<TranslatableStringType> RoleCol { get; set; } = new System.Collections.Generic.List<TranslatableStringType>();
    }

    public class ReporterRoleType
    {
        public TranslatableStringType Name { get; set; }
    }

    public class ReporterRolesType
    {
        [XmlElement("ReporterRole")] public System.Collections.Generic.List<ReporterRoleType> ReporterRoleCol { get; set; } = new System.Collections.Generic.List<ReporterRoleType>();
    }

    /// <summary>
    /// The scenario information the scenario panes read. These elements are read from the document's other
    /// elements (Other), so that reading and writing the document (ToXmlFile) keeps them as they were.
    /// </summary>
    public partial class ScenarioInfo
    {
        static readonly System.Collections.Generic.Dictionary<string, XmlSerializer> serializers = new System.Collections.Generic.Dictionary<string, XmlSerializer>();

        System.Xml.XmlElement Element(string name)
        {
            if (Other != null)
                foreach (System.Xml.XmlElement e in Other)
                    if (e.LocalName == name)
                        return e;
            return null;
        }

        string Text(string name) => Element(name)?.InnerText;

        T Read<T>(string name) where T : class
        {
            System.Xml.XmlElement e = Element(name);
            if (e == null)
                return null;
            XmlSerializer s;
            lock (serializers)
                if (!serializers.TryGetValue(typeof(T).FullName + "/" + name, out s))
                    serializers[typeof(T).FullName + "/" + name] = s = new XmlSerializer(typeof(T), new XmlRootAttribute(name));
            return (T)s.Deserialize(new System.Xml.XmlNodeReader(e));
        }

        [XmlIgnore] public string TargetedManikin => Text("TargetedManikin") ?? "";
        [XmlIgnore] public NamesType AllowedManikins => Read<NamesType>("AllowedManikins");
        [XmlIgnore] public string ScenarioType => Text("ScenarioType") ?? "";
        [XmlIgnore] public TranslatableStringType ShortDescription => Read<TranslatableStringType>("ShortDescription");
        [XmlIgnore] public LearningObjectivesType LearningObjectives => Read<LearningObjectivesType>("LearningObjectives");
        [XmlIgnore] public SingleValueResponsesType Configurations => Read<SingleValueResponsesType>("Configurations");
        [XmlIgnore] public ZalrevelEquipmentType ZalrevelEquipment => Read<ZalrevelEquipmentType>("ZalrevelEquipment");
        [XmlIgnore] public EquipmentCheckListType EquipmentCheckList => Read<EquipmentCheckListType>("EquipmentCheckList");
        [XmlIgnore] public UsedRolesType UsedRoles => Read<UsedRolesType>("UsedRoles");
        [XmlIgnore] public ReporterRolesType ReporterRoles => Read<ReporterRolesType>("ReporterRoles");
        [XmlIgnore] public int MinimumExecuterVersion => int.TryParse(Text("MinimumExecuterVersion"), out int v) ? v : 0;
        [XmlIgnore] public bool IsValidEstimatedMinutesToRun => Element("EstimatedMinutesToRun") != null;
        [XmlIgnore] public string EstimatedMinutesToRun => Text("EstimatedMinutesToRun");
        [XmlIgnore] public string EditorVersion => Text("EditorVersion");
        [XmlIgnore] public bool IsValidAuthor => Element("Author") != null;
        [XmlIgnore] public string Author => Text("Author");
        [XmlIgnore] public bool IsValidVersion => Element("Version") != null;
        [XmlIgnore] public string Version => Text("Version");
        [XmlIgnore] public string DefaultLanguage => Text("DefaultLanguage");
        [XmlIgnore] public System.Collections.Generic.List<string> AlternativeLanguageCol
        {
            get
            {
                var languages = new System.Collections.Generic.List<string>();
                if (Other != null)
                    foreach (System.Xml.XmlElement e in Other)
                        if (e.LocalName == "AlternativeLanguage")
                            languages.Add(e.InnerText);
                return languages;
            }
        }
    }

    public partial class ScenarioPatient
    {
        public string PictureFile { get; set; }
    }
}
