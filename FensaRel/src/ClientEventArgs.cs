/*
 * Defines the EventArgs carriers that pass simulator state to event subscribers: secretions,
 * convulsion, torso motion, seizure intensity, muscle tone, uterus, capillary refill, bleeding and
 * pulses. Most of them take every value in the constructor and expose it through get-only
 * properties, so each receiver sees one fixed snapshot. SecretionsEventArgs.BagUrineVolume and the
 * UterusEventArgs properties are the settable exceptions. PulseEventArgs also maps response ids to
 * its twelve stored sites for reading. Its setter sends a value by id to the
 * Circulation_FluidsManager singleton rather than to its own fields.
 */
using System;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel
{
    /// <summary>
    /// Holds one secretion snapshot: six per-site enable flags, a urine flow type, a fluid flag and
    /// a sweat amount, all fixed when the object is built. BagUrineVolume is not a constructor
    /// parameter, so it stays 0 unless the creator assigns it after construction.
    /// </summary>
    public class SecretionsEventArgs : EventArgs
    {
        /// <summary>Urine collected in the bag, in ml, as the simulator reports it with the secretions.</summary>
        public double BagUrineVolume { get; set; }

        private bool secretionEyesEnabled;

        public bool SecretionEyesEnabled
        {
            get { return secretionEyesEnabled; }
        }

        private bool secretionSweatEnabled;

        public bool SecretionSweatEnabled
        {
            get { return secretionSweatEnabled; }
        }

        private bool secretionEarsEnabled;

        public bool SecretionEarsEnabled
        {
            get { return secretionEarsEnabled; }
        }

        private bool secretionNoseEnabled;

        public bool SecretionNoseEnabled
        {
            get { return secretionNoseEnabled; }
        }

        private bool secretionMouthEnabled;

        public bool SecretionMouthEnabled
        {
            get { return secretionMouthEnabled; }
        }

        private bool secretionFrothEnabled;

        public bool SecretionFrothEnabled
        {
            get { return secretionFrothEnabled; }
        }

        /// <summary>
        /// The constructor stores this string as given without any check, so a null or empty value
        /// reaches the reader unchanged.
        /// </summary>
        private string urineFlowType;

        public string UrineFlowType
        {
            get { return urineFlowType; }
        }

        private bool hasFluids;

        public bool HasFluids
        {
            get { return hasFluids; }
        }

        /// <summary>
        /// No range is applied to this value; whatever int the creator passes is what subscribers
        /// read.
        /// </summary>
        private int sweatAmount;

        public int SweatAmount
        {
            get { return sweatAmount; }
        }

        /// <summary>
        /// The nine parameters include six adjacent bools in a fixed site order (eyes, sweat, ears,
        /// nose, mouth, froth). A swapped pair still compiles, so callers must keep this exact
        /// order.
        /// </summary>
        public SecretionsEventArgs(bool secretionEyesEnabled, bool secretionSweatEnabled, bool secretionEarsEnabled, bool secretionNoseEnabled, bool secretionMouthEnabled, bool secretionFrothEnabled, string urineFlowType, bool hasFluids, int sweatAmount)
        {
            this.secretionEyesEnabled = secretionEyesEnabled;
            this.secretionSweatEnabled = secretionSweatEnabled;
            this.secretionEarsEnabled = secretionEarsEnabled;
            this.secretionNoseEnabled = secretionNoseEnabled;
            this.secretionMouthEnabled = secretionMouthEnabled;
            this.secretionFrothEnabled = secretionFrothEnabled;
            this.urineFlowType = urineFlowType;
            this.hasFluids = hasFluids;
            this.sweatAmount = sweatAmount;
        }
    }

    /// <summary>
    /// Carries the convulsion type as a plain string, fixed at construction.
    /// </summary>
    public class ConvulsionEventArgs : EventArgs
    {
        private string currentConvulsionType;

        public string CurrentConvulsionType
        {
            get { return currentConvulsionType; }
        }

        public ConvulsionEventArgs(string currentConvulsionType)
        {
            this.currentConvulsionType = currentConvulsionType;
        }
    }

    /// <summary>
    /// The value is stored as an int and widened to double by the property, so readers only ever
    /// see whole numbers; for example, 7 is read as 7.0.
    /// </summary>
    public class TorsoMotionEventArgs : EventArgs
    {
        private int torsoMotionValue;

        public double TorsoMotionValue
        {
            get { return torsoMotionValue; }
        }

        public TorsoMotionEventArgs(int torsoMotionValue)
        {
            this.torsoMotionValue = torsoMotionValue;
        }
    }

    /// <summary>
    /// Carries a seizure intensity as an int; this type enforces no range on it.
    /// </summary>
    public class SeizureIntensity_PercentEventArgs : EventArgs
    {
        private int currentSeizureIntensity_Percent;

        public int CurrentSeizureIntensity_Percent
        {
            get { return currentSeizureIntensity_Percent; }
        }

        public SeizureIntensity_PercentEventArgs(int currentSeizureIntensity_Percent)
        {
            this.currentSeizureIntensity_Percent = currentSeizureIntensity_Percent;
        }
    }

    /// <summary>
    /// Carries the muscle tone as a plain string, fixed at construction.
    /// </summary>
    public class MuscleToneEventArgs : EventArgs
    {
        private string currentMuscleToneValue;

        public string CurrentMuscleToneValue
        {
            get { return currentMuscleToneValue; }
        }

        public MuscleToneEventArgs(string currentMuscleToneValue)
        {
            this.currentMuscleToneValue = currentMuscleToneValue;
        }
    }
    /// <summary>
    /// Unlike the other argument types here, all three properties have public setters. Any handler
    /// that receives this instance can therefore change values that later handlers of the same
    /// instance will read.
    /// </summary>
    public class UterusEventArgs : EventArgs
    {
        public UterusMassageResponseEnum UterusMassageResponse { get; set; }
        public int UterusTone { get; set; }
        public int UterusActualTone { get; set; }

        public UterusEventArgs(UterusMassageResponseEnum uterusMassageResponse, int uterusTone, int uterusActualTone)
        {
            UterusMassageResponse = uterusMassageResponse;
            UterusTone = uterusTone;
            UterusActualTone = uterusActualTone;
        }
    }

    /// <summary>
    /// Both refill times are stored whatever the value of IsEnabled, so readers must check that
    /// flag themselves before using the times.
    /// </summary>
    public class CapillaryRefillTimeEventArgs : EventArgs
    {
        bool _isEnabled;
        double _refillTimeSternum;
        double _refillTimeLeftHand;
        public bool IsEnabled
        {
            get { return _isEnabled; }
        }
        public double CapillaryRefillTimeSternum
        {
            get { return _refillTimeSternum; }
        }
        public double CapillaryRefillTimeLeftHand
        {
            get { return _refillTimeLeftHand; }
        }

        public CapillaryRefillTimeEventArgs(bool isEnabled, double capillaryRefillTimeSternum, double capillaryRefillTimeLeftHand)
        {
            _isEnabled = isEnabled;
            _refillTimeSternum = capillaryRefillTimeSternum;
            _refillTimeLeftHand = capillaryRefillTimeLeftHand;
        }
    }

    /// <summary>
    /// Holds two bleeding ports, each with an enabled flag, a value and a venous flag. It also
    /// holds the overall flow, a bleeding flag, the uterus bleeding rate, and loss and tank volumes
    /// in ml, exactly as the constructor receives them.
    /// </summary>
    public class BleedingEventArgs : EventArgs
    {
        private bool lowerPortEnabled;
        private bool upperPortEnabled;
        private int lowerPortValue;
        private int upperPortValue;
        private bool lowerPortIsVenous;
        private bool upperPortIsVenous;
        private int bloodFlow;
        private bool hasBleeding;
        private int uterusBleedingMlPerMin;
        private int bloodLossMl;
        private int bloodTankLossMl;
        private int filledBloodInTankMl;

        public bool LowerPortEnabled
        {
            get { return lowerPortEnabled; }
        }

        public bool UpperPortEnabled
        {
            get { return upperPortEnabled; }
        }

        public int LowerPortValue
        {
            get { return lowerPortValue; }
        }

        public int UpperPortValue
        {
            get { return upperPortValue; }
        }

        public bool LowerPortIsVenous
        {
            get { return lowerPortIsVenous; }
        }

        public bool UpperPortIsVenous
        {
            get { return upperPortIsVenous; }
        }

        public int BloodFlow
        {
            get { return bloodFlow; }
        }

        public bool HasBleeding
        {
            get { return hasBleeding; }
        }

        public int UterusBleedingMlPerMin
        {
            get { return uterusBleedingMlPerMin; }
        }

        public int BloodLossMl
        {
            get { return bloodLossMl; }
        }
        public int BloodTankLossMl
        {
            get { return bloodTankLossMl; }
        }
        public int FilledBloodInTankMl
        {
            get { return filledBloodInTankMl; }
        }

        /// <summary>
        /// Adjacent parameters share types, such as the two port flags and the two port values. A
        /// swapped lower/upper pair therefore compiles without error and ends up on the wrong port.
        /// </summary>
        public BleedingEventArgs(bool lowerPortEnabled, bool upperPortEnabled, int lowerPortValue, int upperPortValue, bool lowerPortIsVenous, bool upperPortIsVenous, int bloodFlow, bool hasBleeding, int uterusBleedingMlPerMin, int bloodLossMl, int bloodTankLossMl, int filledBloodInTankMl)
        {
            this.lowerPortEnabled = lowerPortEnabled;
            this.upperPortEnabled = upperPortEnabled;
            this.lowerPortValue = lowerPortValue;
            this.upperPortValue = upperPortValue;
            this.upperPortIsVenous = upperPortIsVenous;
            this.lowerPortIsVenous = lowerPortIsVenous;
            this.bloodFlow = bloodFlow;
            this.hasBleeding = hasBleeding;
            this.uterusBleedingMlPerMin = uterusBleedingMlPerMin;
            this.bloodLossMl = bloodLossMl;
            this.bloodTankLossMl = bloodTankLossMl;
            this.filledBloodInTankMl = filledBloodInTankMl;
        }
    }

    /// <summary>
    /// Carries the pulse state for twelve body sites. It can be read either by property or by
    /// response id through getPulse.
    /// </summary>
    public class PulseEventArgs : EventArgs
    {
        /// <summary>Every site with a normal pulse.</summary>
        public static PulseEventArgs CreateDefaultPulseEventArgs()
        {
            // Each call returns a new instance with PulseEnum.Normal in all twelve constructor
            // positions, so callers never share one default object.
            return new PulseEventArgs(PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal,
                PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal, PulseEnum.Normal);
        }


        private PulseEnum pulseCentral;
        private PulseEnum pulseNeck;
        private PulseEnum pulseFemoral;
        private PulseEnum pulseLeftLeg;
        private PulseEnum pulseRightLeg;
        private PulseEnum pulseLeftFoot;
        private PulseEnum pulseRightFoot;
        private PulseEnum pulseLeftArm;
        private PulseEnum pulseRightArm;
        private PulseEnum pulseLeftHand;
        private PulseEnum pulseRightHand;
        private PulseEnum pulseUmbilical;

        public PulseEnum PulseCentral
        {
            get { return pulseCentral; }
        }

        public PulseEnum PulseNeck
        {
            get { return pulseNeck; }
        }

        public PulseEnum PulseFemoral
        {
            get { return pulseFemoral; }
        }

        public PulseEnum PulseLeftLeg
        {
            get { return pulseLeftLeg; }
        }

        public PulseEnum PulseRightLeg
        {
            get { return pulseRightLeg; }
        }

        public PulseEnum PulseLeftFoot
        {
            get { return pulseLeftFoot; }
        }

        public PulseEnum PulseRightFoot
        {
            get { return pulseRightFoot; }
        }

        public PulseEnum PulseLeftArm
        {
            get { return pulseLeftArm; }
        }

        public PulseEnum PulseRightArm
        {
            get { return pulseRightArm; }
        }

        public PulseEnum PulseLeftHand
        {
            get { return pulseLeftHand; }
        }

        public PulseEnum PulseRightHand
        {
            get { return pulseRightHand; }
        }
        public PulseEnum PulseUmbilical
        {
            get { return pulseUmbilical; }
        }

        /// <summary>
        /// The argument order follows the field order from central to umbilical. All twelve
        /// parameters have the same type, so the compiler cannot catch a misordered call.
        /// </summary>
        public PulseEventArgs(PulseEnum central, PulseEnum neck, PulseEnum femoral, PulseEnum leftLeg, PulseEnum rightLeg, PulseEnum leftFoot, PulseEnum rightFoot, PulseEnum leftArm, PulseEnum rightArm, PulseEnum leftHand, PulseEnum rightHand, PulseEnum umbilical)
        {
            pulseCentral = central;
            pulseNeck = neck;
            pulseFemoral = femoral;
            pulseLeftLeg = leftLeg;
            pulseRightLeg = rightLeg;
            pulseLeftFoot = leftFoot;
            pulseRightFoot = rightFoot;
            pulseLeftArm = leftArm;
            pulseRightArm = rightArm;
            pulseLeftHand = leftHand;
            pulseRightHand = rightHand;
            pulseUmbilical = umbilical;
        }

        /// <summary>
        /// Looks up the stored pulse for a site id (its ecg_Pulses or PulseValue response, in the
        /// slots SetPulseValues fills). Any other response id throws NotSupportedException.
        /// </summary>
        public PulseEnum getPulse(AllResponsesEnum pulseId)
        {
            // Both id families resolve to the same slot; for example, PulseValueLeftArmWrist and
            // ecg_Pulses_LeftArm both return PulseLeftArm. PulseValueCentralHeart reads the neck
            // slot and PulseValueCentralRadial reads the femoral slot.
            switch (pulseId)
            {
                case AllResponsesEnum.PulseValueCentralCarotid:
                case AllResponsesEnum.ecg_Pulses_Central: { return PulseCentral; }
                case AllResponsesEnum.PulseValueRightLegAnkle:
                case AllResponsesEnum.ecg_Pulses_RightLeg: { return PulseRightLeg; }
                case AllResponsesEnum.PulseValueRightLegRightFoot:
                case AllResponsesEnum.ecg_Pulses_RightFoot: { return PulseRightFoot; }
                case AllResponsesEnum.PulseValueLeftLegAnkle:
                case AllResponsesEnum.ecg_Pulses_LeftLeg: { return PulseLeftLeg; }
                case AllResponsesEnum.PulseValueLeftLegLeftFoot:
                case AllResponsesEnum.ecg_Pulses_LeftFoot: { return PulseLeftFoot; }
                case AllResponsesEnum.PulseValueRightArmWrist:
                case AllResponsesEnum.ecg_Pulses_RightArm: { return PulseRightArm; }
                case AllResponsesEnum.PulseValueRightArmRightHand:
                case AllResponsesEnum.ecg_Pulses_RightHand: { return PulseRightHand; }
                case AllResponsesEnum.PulseValueLeftArmWrist:
                case AllResponsesEnum.ecg_Pulses_LeftArm: { return PulseLeftArm; }
                case AllResponsesEnum.PulseValueLeftArmLeftHand:
                case AllResponsesEnum.ecg_Pulses_LeftHand: { return PulseLeftHand; }
                case AllResponsesEnum.PulseValueCentralHeart:
                case AllResponsesEnum.ecg_Pulses_Neck: { return PulseNeck; }
                case AllResponsesEnum.PulseValueCentralRadial:
                case AllResponsesEnum.ecg_Pulses_Femoral: { return PulseFemoral; }
                case AllResponsesEnum.PulseValueUmbilical:
                case AllResponsesEnum.ecg_Pulses_Umbilical: { return PulseUmbilical; }
                default:
                    {
                        throw new System.NotSupportedException();
                    }
            }
        }

        /// <summary>
        /// Writes the value to the matching property of Circulation_FluidsManager.Instance and
        /// leaves this object's private fields untouched. getPulse on this same instance still
        /// returns the value set at construction. Only ecg_Pulses ids are accepted here. The
        /// PulseValue ids that getPulse does accept fall to the default case and throw
        /// NotSupportedException.
        /// </summary>
        public void setPulseVariable(AllResponsesEnum pulseId, PulseEnum pulseValue)
        {
            switch (pulseId)
            {
                case AllResponsesEnum.ecg_Pulses_Central: { Circulation_FluidsManager.Instance.PulseCentral = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_RightLeg: { Circulation_FluidsManager.Instance.PulseRightLeg = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_RightFoot: { Circulation_FluidsManager.Instance.PulseRightFoot = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_LeftLeg: { Circulation_FluidsManager.Instance.PulseLeftLeg = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_LeftFoot: { Circulation_FluidsManager.Instance.PulseLeftFoot = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_RightArm: { Circulation_FluidsManager.Instance.PulseRightArm = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_RightHand: { Circulation_FluidsManager.Instance.PulseRightHand = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_LeftArm: { Circulation_FluidsManager.Instance.PulseLeftArm = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_LeftHand: { Circulation_FluidsManager.Instance.PulseLeftHand = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_Neck: { Circulation_FluidsManager.Instance.PulseNeck = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_Femoral: { Circulation_FluidsManager.Instance.PulseFemoral = pulseValue; } break;
                case AllResponsesEnum.ecg_Pulses_Umbilical: { Circulation_FluidsManager.Instance.PulseUmbilical = pulseValue; } break;
                default:
                    {
                        throw new System.NotSupportedException();
                    }
            }
        }

    }
}
