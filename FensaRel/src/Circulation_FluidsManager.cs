/*
 * Mirrors a set of server-side response parameters (pulses, bleeding and blood tank, secretions,
 * convulsions, muscle tone, head and eye seizures, uterus, liver and capillary refill) in one
 * lazily created singleton, and turns their changes into typed events. SetupParameters must run
 * before most properties are read. It creates each mirror parameter by name, attaches a value
 * listener that routes it to a change method, and then calls a series of change methods once so
 * that existing subscribers get the starting state. Most change methods build a snapshot from the
 * typed properties, raise their event only when something is subscribed, and report exceptions to
 * ClientWarningManager rather than throwing. Property setters write back through the same mirror
 * parameters, and many getters return fixed fallbacks when a parameter was never created.
 */
#region using

using System;
using NetCommonLib;
using NetClientLib;
using ElteNoPublic;
using NetDataLib;
using System.Windows;
using NetRpcLib;
using NetParamLibCS;
using ObsaVex;
using Zalrevel.ScenarioFileLib;
using Zalrevel.ManikinCapabilitiesHelper;


#endregion

namespace FensaRel
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object. All state lives in
    /// the mirror fields, which stay null until SetupParameters assigns them.
    /// </summary>
    public class Circulation_FluidsManager
    {
        #region Pulses

        /// <summary>
        /// Raw string mirrors of the twelve pulse sites. They are null until SetupParameters
        /// creates them, and the pulse properties below have no null check, so reading one earlier
        /// throws a NullReferenceException.
        /// </summary>
        private ParameterDocValue<string> pulseCentral;
        private ParameterDocValue<string> pulseRightLeg;
        private ParameterDocValue<string> pulseLeftLeg;
        private ParameterDocValue<string> pulseRightFoot;
        private ParameterDocValue<string> pulseLeftFoot;
        private ParameterDocValue<string> pulseRightArm;
        private ParameterDocValue<string> pulseLeftArm;
        private ParameterDocValue<string> pulseRightHand;
        private ParameterDocValue<string> pulseLeftHand;
        private ParameterDocValue<string> pulseFemoral;
        private ParameterDocValue<string> pulseNeck;
        private ParameterDocValue<string> pulseUmbilical;

        /// <summary>
        /// An empty string reads as Normal, so a freshly created or cleared parameter still yields
        /// a usable value. Any other text goes through PulseEnumFromString, and the setter stores
        /// the matching string form. The other eleven site properties repeat this pattern, each
        /// with its own field.
        /// </summary>
        public Enumerations.PulseEnum PulseCentral
        {
            get
            {
                if (this.pulseCentral.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseCentral.paramValue);
            }
            set
            {
                pulseCentral.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseRightLeg
        {
            get
            {
                if (this.pulseRightLeg.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseRightLeg.paramValue);
            }
            set
            {
                pulseRightLeg.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseLeftLeg
        {
            get
            {
                if (this.pulseLeftLeg.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseLeftLeg.paramValue);
            }
            set
            {
                pulseLeftLeg.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseRightFoot
        {
            get
            {
                if (this.pulseRightFoot.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseRightFoot.paramValue);
            }
            set
            {
                pulseRightFoot.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseLeftFoot
        {
            get
            {
                if (this.pulseLeftFoot.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseLeftFoot.paramValue);
            }
            set
            {
                pulseLeftFoot.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseRightArm
        {
            get
            {
                if (this.pulseRightArm.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseRightArm.paramValue);
            }
            set
            {
                pulseRightArm.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseLeftArm
        {
            get
            {
                if (this.pulseLeftArm.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseLeftArm.paramValue);
            }
            set
            {
                pulseLeftArm.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseRightHand
        {
            get
            {
                if (this.pulseRightHand.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseRightHand.paramValue);
            }
            set
            {
                pulseRightHand.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseLeftHand
        {
            get
            {
                if (this.pulseLeftHand.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseLeftHand.paramValue);
            }
            set
            {
                pulseLeftHand.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseFemoral
        {
            get
            {
                if (this.pulseFemoral.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseFemoral.paramValue);
            }
            set
            {
                pulseFemoral.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseNeck
        {
            get
            {
                if (this.pulseNeck.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseNeck.paramValue);
            }
            set
            {
                pulseNeck.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseUmbilical
        {
            get
            {
                if (this.pulseUmbilical.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(pulseUmbilical.paramValue);
            }
            set
            {
                pulseUmbilical.paramValue = Enumerations.PulseEnumToString(value);
            }
        }

        /// <summary>
        /// Mirrors of the limited counterpart of each pulse site. SetupParameters names each one
        /// after its base parameter's Name with ".Limited" appended, so each base field must exist
        /// before its limited partner is created.
        /// </summary>
        protected ParameterDocValue<string> _PulseAdjustedCentral;
        protected ParameterDocValue<string> _PulseAdjustedRightLeg;
        protected ParameterDocValue<string> _PulseAdjustedLeftLeg;
        protected ParameterDocValue<string> _PulseAdjustedRightFoot;
        protected ParameterDocValue<string> _PulseAdjustedLeftFoot;
        protected ParameterDocValue<string> _PulseAdjustedRightArm;
        protected ParameterDocValue<string> _PulseAdjustedLeftArm;
        protected ParameterDocValue<string> _PulseAdjustedRightHand;
        protected ParameterDocValue<string> _PulseAdjustedLeftHand;
        protected ParameterDocValue<string> _PulseAdjustedFemoral;
        protected ParameterDocValue<string> _PulseAdjustedNeck;
        protected ParameterDocValue<string> _PulseAdjustedUmbilical;

        /// <summary>
        /// Uses the same rule as the base properties, where an empty string means Normal.
        /// Pulses_Changed reads this property and its eleven siblings to build the second snapshot
        /// it sends.
        /// </summary>
        public Enumerations.PulseEnum PulseAdjustedCentral
        {
            get
            {
                if (this._PulseAdjustedCentral.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedCentral.paramValue);
            }
            set
            {
                _PulseAdjustedCentral.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedRightLeg
        {
            get
            {
                if (this._PulseAdjustedRightLeg.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedRightLeg.paramValue);
            }
            set
            {
                _PulseAdjustedRightLeg.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedLeftLeg
        {
            get
            {
                if (this._PulseAdjustedLeftLeg.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedLeftLeg.paramValue);
            }
            set
            {
                _PulseAdjustedLeftLeg.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedRightFoot
        {
            get
            {
                if (this._PulseAdjustedRightFoot.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedRightFoot.paramValue);
            }
            set
            {
                _PulseAdjustedRightFoot.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedLeftFoot
        {
            get
            {
                if (this._PulseAdjustedLeftFoot.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedLeftFoot.paramValue);
            }
            set
            {
                _PulseAdjustedLeftFoot.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedRightArm
        {
            get
            {
                if (this._PulseAdjustedRightArm.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedRightArm.paramValue);
            }
            set
            {
                _PulseAdjustedRightArm.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedLeftArm
        {
            get
            {
                if (this._PulseAdjustedLeftArm.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedLeftArm.paramValue);
            }
            set
            {
                _PulseAdjustedLeftArm.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedRightHand
        {
            get
            {
                if (this._PulseAdjustedRightHand.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedRightHand.paramValue);
            }
            set
            {
                _PulseAdjustedRightHand.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedLeftHand
        {
            get
            {
                if (this._PulseAdjustedLeftHand.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedLeftHand.paramValue);
            }
            set
            {
                _PulseAdjustedLeftHand.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedFemoral
        {
            get
            {
                if (this._PulseAdjustedFemoral.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedFemoral.paramValue);
            }
            set
            {
                _PulseAdjustedFemoral.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedNeck
        {
            get
            {
                if (this._PulseAdjustedNeck.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedNeck.paramValue);
            }
            set
            {
                _PulseAdjustedNeck.paramValue = Enumerations.PulseEnumToString(value);
            }
        }
        public Enumerations.PulseEnum PulseAdjustedUmbilical
        {
            get
            {
                if (this._PulseAdjustedUmbilical.paramValue == "")
                    return Enumerations.PulseEnum.Normal;
                return Enumerations.PulseEnumFromString(_PulseAdjustedUmbilical.paramValue);
            }
            set
            {
                _PulseAdjustedUmbilical.paramValue = Enumerations.PulseEnumToString(value);
            }
        }

        /// <summary>
        /// Subscribers get two snapshots for every change: args comes from the base pulse
        /// properties and adjustedArgs from the PulseAdjusted properties, both read at the moment
        /// the event is raised.
        /// </summary>
        public delegate void PulseChangeHandler(object sender, PulseEventArgs args, PulseEventArgs adjustedArgs);
        /// <summary>
        /// Both fields are public mirrors. Their changes go out as plain booleans through
        /// SilencePulsesUpdate and PulseRulesUpdate, not through the pulse snapshots.
        /// </summary>
        public ParameterDocValue<bool> silencePulses;
        public ParameterDocValue<bool> enablePulseRules;

        #endregion


        #region Bleeding
        /// <summary>
        /// Mirrors the lower port rate parameter, whose server name ends in _Percent. A change to
        /// it raises the full bleeding snapshot through Bleeding_Changed, not a separate event.
        /// </summary>
        public ParameterDocValue<int> lowerPortBleedingValue;
        public int LowerPortBleedingValue
		{
			get{
				return this.lowerPortBleedingValue.paramValue;
			}
			set{
				this.lowerPortBleedingValue.paramValue = value;
			}
		}

        public ParameterDocValue<bool> lowerPortBleedingEnable;
        public bool LowerPortBleedingEnable
        {
            get
            {
                return this.lowerPortBleedingEnable.paramValue;
            }
            set
            {
                this.lowerPortBleedingEnable.paramValue = value;
            }
        }

        /// <summary>
        /// Holds a bleeding-type string, not a boolean. LowerPortIsVenous is true only when the
        /// text equals the venous string, so the arterial string, an empty string or any other text
        /// all read as false.
        /// </summary>
        public ParameterDocValue<string> lowerPortIsVenous;
        public bool LowerPortIsVenous
        {
            get
            {
              return this.lowerPortIsVenous.paramValue == Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_VENOUS);
            }
            set
            {
              // Writing false stores the arterial string, so after any write through this setter
              // the parameter holds exactly one of the two type strings.
              this.lowerPortIsVenous.paramValue =  value? Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_VENOUS) : Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_ARTERIAL);
            }
        }

        public ParameterDocValue<int> upperPortBleedingValue;
        public int UpperPortBleedingValue
        {
            get
            {
                return this.upperPortBleedingValue.paramValue;
            }
            set
            {
                this.upperPortBleedingValue.paramValue = value;
            }
        }

        public ParameterDocValue<bool> upperPortBleedingEnable;
        public bool UpperPortBleedingEnable
        {
            get
            {
                return this.upperPortBleedingEnable.paramValue;
            }
            set
            {
                this.upperPortBleedingEnable.paramValue = value;
            }
        }

        public ParameterDocValue<string> upperPortIsVenous;
        /// <summary>
        /// Uses the same venous-or-arterial mapping as LowerPortIsVenous, applied to the upper
        /// port's type parameter.
        /// </summary>
        public bool UpperPortIsVenous
        {
            get
            {
              return this.upperPortIsVenous.paramValue == Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_VENOUS);
            }
            set
            {
              this.upperPortIsVenous.paramValue =  value? Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_VENOUS) : Enumerations.BleedingTypeEnumToString(Enumerations.BleedingTypeEnum.BLEEDING_TYPE_ARTERIAL);
            }
        }

        private ParameterDocValue<int> uterusBleedingMlPerMin;
        public int UterusBleedingMlPerMin
        {
            get
            {
                return this.uterusBleedingMlPerMin.paramValue;
            }
            set
            {
                this.uterusBleedingMlPerMin.paramValue = value;
            }
        }

        /// <summary>
        /// Mirrors the accumulated blood loss parameter. Changes to it feed the bleeding snapshot
        /// along with the rate and tank values.
        /// </summary>
        private ParameterDocValue<int> bloodLossMl;
        /// <summary>The amount of blood that has been lost since the beginning of the scenario. ml.</summary>
        public int BloodLossMl
        {
            get
            {
                return this.bloodLossMl.paramValue;
            }
            set
            {
                this.bloodLossMl.paramValue = value;
            }
        }

        /// <summary>
        /// Both constants are 0. The tank getters below fall back to them when their parameter was
        /// never created, so callers read 0 instead of hitting a null reference.
        /// </summary>
        public const int UNKNOWN_BLOOD_TANK_SIZE_ML = 0; // 0 meaning "unknown".
        public const int DEFAULT_BLOOD_TANK_SIZE_ML = 0;


        private ParameterDocValue<int> bloodTankLossMl;
        /// <summary>The amount of blood that has been lost <b>and</b> deposited into the blood tank.</summary>
        public int BloodTankLossMl
        {
            // The null-conditional read returns UNKNOWN_BLOOD_TANK_SIZE_ML when the parameter is
            // missing. The setter has no such guard and throws in that case.
            get => bloodTankLossMl?.paramValue ?? UNKNOWN_BLOOD_TANK_SIZE_ML;
            set => bloodTankLossMl.paramValue = value;
        }


        private ParameterDocValue<int> filledBloodTankVolumeMl;
        /// <summary>Blood Tank size - BANDAID. Needed on HW SmartCPR, that does not have the "client check" function.</summary>
        public int BloodTankStartVolumeMl
        {
            // A missing parameter reads as DEFAULT_BLOOD_TANK_SIZE_ML, which is 0.
            get => filledBloodTankVolumeMl?.paramValue ?? DEFAULT_BLOOD_TANK_SIZE_ML;
            set
            {
                // After storing the new size, the setter fires resetBloodVolume if it was created.
                // It then raises Bleeding_Changed directly, so subscribers get a snapshot carrying
                // the new start volume during this call without depending on the value listener.
                filledBloodTankVolumeMl.paramValue = value;
                this.resetBloodVolume?.TriggerEvent(null, null);
                Bleeding_Changed(this, null);
            }
        }

        /// <summary>
        /// Mirrors the server parameter MeasuredBloodFlow. Its value goes into the bleeding
        /// snapshot as the blood flow field.
        /// </summary>
        private ParameterDocValue<int> bloodFlow;
        public int BloodFlow
        {
            get
            {
                return this.bloodFlow.paramValue;
            }
            set
            {
                this.bloodFlow.paramValue = value;
            }
        }


        /// <summary>
        /// Created as a ParameterVariableInteger with USER_EDIT type, not the CLIENT_HELPER type
        /// used by most parameters here. Its changes go to BleedingFactorChanged and do not appear
        /// in the bleeding snapshot.
        /// </summary>
        private ParameterVariableInteger bleedingRateFactor;
        public int BleedingRateFactor
        {
            get
            {
                return this.bleedingRateFactor.paramValue;
            }
            set
            {
                this.bleedingRateFactor.paramValue = value;
            }
        }

        /// <summary>
        /// Exposed read-only through HasBleeding. It also feeds Bleeding_Changed, where it travels
        /// as the has-bleeding flag.
        /// </summary>
        public ParameterDocValue<bool> hasBleeding;
        public bool HasBleeding
        {
            get
            {
                return hasBleeding.paramValue;
            }
        }

        /// <summary>
        /// An event parameter, not a value. No listener is attached to it here, and the only
        /// trigger in this class is the BloodTankStartVolumeMl setter, which guards it with a null
        /// check.
        /// </summary>
        private ParameterDocEvent resetBloodVolume;


        public delegate void BleedingChangeHandler(object sender, BleedingEventArgs args);

        /// <summary>
        /// The int factor from BleedingRateFactor widens implicitly to long when the event is
        /// raised, so no value is lost.
        /// </summary>
        public delegate void BleedingFactorChangeHandler(object sender, long bleedingFactor);

        #endregion

        #region Fluids

        #region Secretions
        private
        ParameterDocValue<bool> secretionEyes;
        /// <summary>
        /// Each boolean secretion flag below reads and writes its mirror without a null check and
        /// feeds SecretionsChanged.
        /// </summary>
        public bool SecretionEyes
        {
            get
            {
                return this.secretionEyes.paramValue;
            }
            set
            {
                this.secretionEyes.paramValue = value;
            }
        }

        /// <summary>
        /// A derived value, not a mirror. The lifted comparison gives false when the sweat
        /// parameter is missing, false for an amount of 0 or less, and true for 1 or more. For
        /// example, an amount of 3 reads as enabled.
        /// </summary>
        public bool SecretionSweatEnabled
        {
            get => secretionSweatAmount?.paramValue > 0;
        }

        private ParameterDocValue<bool> secretionEars;
        public bool SecretionEars
        {
            get
            {
                return this.secretionEars.paramValue;
            }
            set
            {
                this.secretionEars.paramValue = value;
            }
        }

        private
        ParameterDocValue<bool> secretionNose;
        public bool SecretionNose
        {
            get
            {
                return this.secretionNose.paramValue;
            }
            set
            {
                this.secretionNose.paramValue = value;
            }
        }
        private
        ParameterDocValue<bool> secretionMouth;
        public bool SecretionMouth
        {
            get
            {
                return this.secretionMouth.paramValue;
            }
            set
            {
                this.secretionMouth.paramValue = value;
            }
        }

        private
        ParameterDocValue<bool> secretionFroth;
        public bool SecretionFroth
        {
            get
            {
                return this.secretionFroth.paramValue;
            }
            set
            {
                this.secretionFroth.paramValue = value;
            }
        }

        /// <summary>
        /// Passed into the secretion snapshot as raw text. This class does not convert or validate
        /// it.
        /// </summary>
        private
        ParameterDocValue<string> urineFlowType;
        public string UrineFlowType
        {
            get
            {
                return this.urineFlowType.paramValue;
            }
            set
            {
                this.urineFlowType.paramValue = value;
            }
        }

        private
        ParameterDocValue<int> secretionSweatAmount;
        public int SecretionSweatAmount
        {
            // Reads 0 and ignores writes when the sweat parameter was never created. This keeps
            // SecretionSweatEnabled and the snapshot consistent with an absent parameter.
            get => secretionSweatAmount?.paramValue ?? 0;

            set
            {
                if (secretionSweatAmount != null)
                    secretionSweatAmount.paramValue = value;
            }
        }

        public ParameterDocValue<bool> hasFluids;
        public bool HasFluids
        {
            get
            {
                return hasFluids.paramValue;
            }
        }

        /// <summary>
        /// Cached secretion snapshot. It starts with every flag false, empty urine text and a sweat
        /// amount of 0. SecretionsChanged replaces it only when SecretionsChangeFromServer has a
        /// subscriber, so with no subscriber CurrentSecretionsValue keeps the starting snapshot
        /// even after the server changes.
        /// </summary>
        private SecretionsEventArgs currentSecretions = new SecretionsEventArgs(false, false, false, false, false, false, "", false, 0);
        public SecretionsEventArgs CurrentSecretionsValue
        {
            get
            {
                return currentSecretions;
            }
        }

        public delegate void SecretionsChangeHandler(object sender, SecretionsEventArgs args);

        #endregion

        #region Convulsions

        private ParameterDocValue<string> currentConvulsionType;
        /// <summary>
        /// An empty string when the parameter is missing; writes are ignored in that case.
        /// </summary>
        public string CurrentConvulsionType
        {
            get
            {
                if (currentConvulsionType != null)
                    return currentConvulsionType.paramValue;
                return "";
            }
            set
            {
                if (currentConvulsionType != null)
                    currentConvulsionType.paramValue = value;
            }
        }

        public delegate void ConvulsionChangeHandler(object sender, ConvulsionEventArgs args);

        #endregion

        #region Fontanelles
        private ParameterDocValue<bool> fontanelles;
        public bool Fontanelles
        {
            // Reads false when the parameter is missing, and the setter does nothing in that case.
            get => fontanelles != null && fontanelles.paramValue;

            set
            {
                if (fontanelles != null)
                    fontanelles.paramValue = value;
            }
        }
        #endregion

        #region TorsoMotion

        private ParameterDocValue<int> torsoMotionValue;
        /// <summary>
        /// Reads 0 when the parameter is missing. The server name ends in _Percent, and
        /// TorsoMotionChange passes this value on unchanged.
        /// </summary>
        public int TorsoMotionValue
        {
            get
            {
                if (torsoMotionValue != null)
                    return torsoMotionValue.paramValue;
                return 0;
            }
            set
            {
                if (torsoMotionValue != null)
                    torsoMotionValue.paramValue = value;
            }
        }

        public delegate void TorsoMotionChangeHandler(object sender, TorsoMotionEventArgs args);

        #endregion

        #region MuscleTone

        private ParameterDocValue<string> currentMuscleToneValue;
        /// <summary>
        /// An empty string when the parameter is missing. MuscleToneChange sends this text without
        /// conversion.
        /// </summary>
        public string CurrentMuscleToneValue
        {
            get
            {
                if (currentMuscleToneValue != null)
                    return currentMuscleToneValue.paramValue;
                return "";
            }
            set
            {
                if (currentMuscleToneValue != null)
                    currentMuscleToneValue.paramValue = value;
            }
        }

        public delegate void MuscleToneChangeHandler(object sender, MuscleToneEventArgs args);

        #endregion

        #region LimpHead

        private ParameterDocValue<bool> currentLimpHeadValue;
        public bool CurrentLimpHeadValue
        {
            // Unlike the false fallbacks elsewhere in this class, a missing parameter reads as
            // true here, so a caller that reads before setup sees a limp head.
            get => currentLimpHeadValue == null || currentLimpHeadValue.paramValue;

            set
            {
                if (currentLimpHeadValue != null)
                    currentLimpHeadValue.paramValue = value;
            }
        }
        /// <summary>
        /// A public, writable field that SetupParameters uses as the parameter name when creating
        /// currentLimpHeadValue. Changing it only has an effect before that call.
        /// </summary>
        public string LimpHeadResponse = "Zalrevel.Response.HeadLimp";

        public delegate void LimpHeadChangeHandler(object sender, BoolEventArgs args);

        #endregion

        #region HeadSeizures

        private ParameterDocValue<bool> currentHeadSeizuresValue;

        public bool CurrentHeadSeizuresValue
        {
            // Same rule as CurrentLimpHeadValue: a missing parameter reads as true, and writes to
            // it are dropped.
            get => currentHeadSeizuresValue == null || currentHeadSeizuresValue.paramValue;

            set
            {
                if (currentHeadSeizuresValue != null)
                    currentHeadSeizuresValue.paramValue = value;
            }
        }
        /// <summary>
        /// Read by SetupParameters as the parameter name for currentHeadSeizuresValue, so changing
        /// it only matters before setup runs.
        /// </summary>
        public string HeadSeizuresResponse = "Zalrevel.Response.HeadSeizure";

        public delegate void HeadSeizuresChangeHandler(object sender, BoolEventArgs args);

        #endregion

        #region Eye seizures

        /// <summary>
        /// CurrentEyeSeizuresValue uses these three together. The override is written there but has
        /// no listener, while lid status and blink frequency each have one.
        /// </summary>
        protected ParameterDocValue<string> lidStatus;
        protected ParameterVariableInteger blinkSignal;
        protected ParameterVariableInteger blinkSignalOverride;
        /// <summary>
        /// Values restored when eye seizures are switched off. They start as the default eyelid
        /// status and 2, and those starting values are what get restored if the seizure state was
        /// entered some other way and then cleared through the setter.
        /// </summary>
        private string storedLidStatus = Enumerations.EyelidStatusEnumToString(Enumerations.EyelidStatusEnum.EYELIDS_STATUS_DEFAULT);
        private int storedBlinkSignal = 2;

        /// <summary>
        /// Each flag is set before a local write in CurrentEyeSeizuresValue and cleared by the
        /// matching listener. UpdateEyesSeizure raises the event only when both are clear.
        /// </summary>
        private bool eyeBlinkChangesAreLocal = false;
        private bool eyeLidChangesAreLocal = false;

        public bool CurrentEyeSeizuresValue
        {
            // True only when both conditions hold: the lid status equals the twitch string and the
            // override equals 4. A twitching lid with any other override, or override 4 with any
            // other lid status, reads as false.
            get => lidStatus.paramValue == Enumerations.EyelidStatusEnumToString(Enumerations.EyelidStatusEnum.EYELIDS_STATUS_TWITCH) && blinkSignalOverride.paramValue == 4;

            set
            {
                // Returns without writing when the requested state already holds. Repeated sets
                // therefore neither save the stored values again nor mark changes as local.
                if (CurrentEyeSeizuresValue != value)
                {
                    if (value)
                    {
                        // Saves the current state before overwriting it. The saved blink value
                        // comes from blinkSignal, but the restore below writes it into
                        // blinkSignalOverride.
                        storedBlinkSignal = blinkSignal.paramValue;
                        storedLidStatus = lidStatus.paramValue;
                        // The flags are raised before the writes, so the listener callbacks those
                        // writes cause count as local until each listener clears its own flag.
                        eyeLidChangesAreLocal = true;
                        eyeBlinkChangesAreLocal = true;
                        lidStatus.paramValue = Enumerations.EyelidStatusEnumToString(Enumerations.EyelidStatusEnum.EYELIDS_STATUS_TWITCH);
                        blinkSignalOverride.paramValue = 4;
                    }
                    else
                    {
                        // Restores the saved lid status and writes the saved blink value into the
                        // override. If true was never set through this setter, the initial default
                        // status and 2 are used.
                        eyeLidChangesAreLocal = true;
                        eyeBlinkChangesAreLocal = true;
                        lidStatus.paramValue = storedLidStatus;
                        blinkSignalOverride.paramValue = storedBlinkSignal;
                    }
                }
            }
        }

        public string EyeSeizuresResponse = "Zalrevel.Response.Eyes.EyelidStatus";

        /// <summary>
        /// Clears only the lid flag. For example, setting true marks both flags; a lid update then
        /// clears the lid flag and nothing is raised; a later blink-frequency update clears the
        /// other flag and EyeSeizuresChange fires once.
        /// </summary>
        private void OnEyeLidChanged(object sender, EventArgs args)
        {
            eyeLidChangesAreLocal = false;
            UpdateEyesSeizure();
        }

        /// <summary>
        /// Listens on blinkSignal, not on blinkSignalOverride. Only changes to the blink frequency
        /// parameter clear this flag.
        /// </summary>
        private void OnBlinkRateChanged(object sender, EventArgs args)
        {
            eyeBlinkChangesAreLocal = false;
            UpdateEyesSeizure();
        }

        /// <summary>
        /// When neither flag is set, as after setup's two trigger calls, every lid or
        /// blink-frequency change raises the event right away.
        /// </summary>
        private void UpdateEyesSeizure()
        {
            if (!eyeLidChangesAreLocal && !eyeBlinkChangesAreLocal)
                EyeSeizuresChange(null, null);
        }

        public delegate void EyeSeizuresChangeHandler(object sender, BoolEventArgs args);

        #endregion

        #region Uterus boggy

        /// <summary>
        /// A missing parameter and an empty string both read as NoContraction; anything else goes
        /// through UterusMassageResponseEnumFromString. The setter skips the write when the
        /// converted string already matches, so setting the same value leaves the parameter
        /// untouched.
        /// </summary>
        public Enumerations.UterusMassageResponseEnum UterusMassageResponse
        {
            get
            {
                if (string.IsNullOrEmpty(this.uterusMassageResponse?.paramValue))
                    return Enumerations.UterusMassageResponseEnum.NoContraction;

                return Enumerations.UterusMassageResponseEnumFromString(this.uterusMassageResponse?.paramValue);
            }
            set
            {
                if (this.uterusMassageResponse != null)
                {
                    var convertedValue = Enumerations.UterusMassageResponseEnumToString(value);
                    if (convertedValue != uterusMassageResponse.paramValue)
                    {
                        this.uterusMassageResponse.paramValue = convertedValue;
                    }
                }
            }
        }
        private ParameterDocValue<string> uterusMassageResponse;

        /// <summary>The uterus massage response as the server string (the boggy-uterus setting of older panes).</summary>
        public string CurrentBoggyUterusValue
        {
            // Gives raw string access to the same parameter as UterusMassageResponse. It returns
            // null, not an empty string, when the parameter is missing.
            get { return this.uterusMassageResponse?.paramValue; }
            set
            {
                if (this.uterusMassageResponse != null)
                    this.uterusMassageResponse.paramValue = value;
            }
        }

        /// <summary>The uterus tone percent as text (the uterus-pressure setting of older panes).</summary>
        public string CurrentUterusPressureValue
        {
            // A text view of UterusTone. Reading gives "100" when the tone parameter is missing.
            // Writing "85" sets the tone to 85, while text that int.TryParse rejects, such as
            // "85%" or an empty string, is ignored.
            get { return UterusTone.ToString(); }
            set
            {
                int tone;
                if (int.TryParse(value, out tone))
                    UterusTone = tone;
            }
        }

        public int UterusTone
        {
            get
            {
                // A missing tone parameter reads as 100, and writes to it are dropped.
                if (uterusTone == null) return 100;

                return uterusTone.paramValue;
            }
            set
            {
                if (uterusTone != null)
                {
                    uterusTone.paramValue = value;
                }
            }
        }
        private ParameterDocValue<int> uterusTone;

        /// <summary>
        /// A separate mirror from UterusTone, created from a control parameter name rather than a
        /// response name. It also reads 100 when missing, and both tones travel together in the
        /// uterus event.
        /// </summary>
        public int UterusActualTone
        {
            get
            {
                if (uterusActualTone == null) return 100;

                return uterusActualTone.paramValue;
            }
            set
            {
                if (uterusActualTone != null)
                {
                    uterusActualTone.paramValue = value;
                }
            }
        }
        private ParameterDocValue<int> uterusActualTone;

        public bool CurrentIsUterusAutofirmEnabledValue
        {
            get => isUterusAutofirmEnabled?.paramValue ?? false;

            set
            {
                if (isUterusAutofirmEnabled != null)
                    isUterusAutofirmEnabled.paramValue = value;
            }
        }
        private ParameterDocValue<bool> isUterusAutofirmEnabled;

        public delegate void BoggyUterusChangeHandler(object sender, UterusEventArgs args);

        #endregion

        #region Seizure Intensity - Percent

        private ParameterDocValue<int> currentSeizureIntensity_Percent;

        /// <summary>
        /// Reads 0 and ignores writes when the parameter is missing. SeizureIntensity_PercentChange
        /// sends this value unchanged.
        /// </summary>
        public int CurrentSeizureIntensity_Percent
        {
            get
            {
                if (currentSeizureIntensity_Percent != null)
                    return currentSeizureIntensity_Percent.paramValue;
                return 0;
            }
            set
            {
                if (currentSeizureIntensity_Percent != null)
                    currentSeizureIntensity_Percent.paramValue = value;
            }
        }

        public delegate void SeizureIntensity_PercentChangeHandler(object sender, SeizureIntensity_PercentEventArgs args);

        #endregion

        #region EnlargedLiver
        private ParameterDocValue<bool> enlargedLiver;
        public bool EnlargedLiver
        {
            // Reads false when the liver parameter is missing, which is what happens when setup
            // skips it for a manikin without the feature.
            get => enlargedLiver != null && enlargedLiver.paramValue;

            set
            {
                if (enlargedLiver != null)
                    enlargedLiver.paramValue = value;
            }
        }
        #endregion

        #region CapillaryRefillTime

        private ParameterDocValue<bool> enableCapillaryRefill;
        public bool EnableCapillaryRefill
        {
            // Reads false when the parameter is missing. The capillary event always sends this
            // flag together with both refill times.
            get => enableCapillaryRefill != null && enableCapillaryRefill.paramValue;

            set
            {
                if (enableCapillaryRefill != null)
                    enableCapillaryRefill.paramValue = value;
            }
        }

        private ParameterDocValue<double> capillaryRefillTimeSternum;
        /// <summary>
        /// Times are doubles whose server names end in _Seconds. Each reads 0 when its parameter is
        /// missing.
        /// </summary>
        public double CapillaryRefillTimeSternum
        {
            get
            {
                if (capillaryRefillTimeSternum != null)
                    return capillaryRefillTimeSternum.paramValue;
                return 0;
            }
            set
            {
                if (capillaryRefillTimeSternum != null)
                    capillaryRefillTimeSternum.paramValue = value;
            }
        }

        private ParameterDocValue<double> capillaryRefillTimeLeftHand;
        public double CapillaryRefillTimeLeftHand
        {
            get
            {
                if (capillaryRefillTimeLeftHand != null)
                    return capillaryRefillTimeLeftHand.paramValue;
                return 0;
            }
            set
            {
                if (capillaryRefillTimeLeftHand != null)
                    capillaryRefillTimeLeftHand.paramValue = value;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Private so that Instance is the only way to construct the manager. No parameters are
        /// created here.
        /// </summary>
        private Circulation_FluidsManager()
        {
        }
        //singelton method
        private static Circulation_FluidsManager obj = null;
        /// <summary>
        /// Created lazily on first access. Callers must still run SetupParameters or
        /// SetupParametersIfNeeded before reading most properties, because the fields start out
        /// null.
        /// </summary>
        public static Circulation_FluidsManager Instance
        {
            get
            {
                if (obj == null)
                    obj = new Circulation_FluidsManager();
                return obj;
            }
        }

        /// <summary>
        /// Resolved once, when the class is first initialized, through SessionManager with the
        /// argument "CL". Every parameter created in SetupParameters uses this list name.
        /// </summary>
        static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Uses pulseCentral as the marker because it is the first parameter created. If setup
        /// threw before creating it, the next call retries; if it threw later, the partly created
        /// set is kept and this method does not retry.
        /// </summary>
        public void SetupParametersIfNeeded()
        {
            if (pulseCentral == null)
            {
                SetupParameters();
            }
        }

        /// <summary>
        /// Has no guard of its own, so each call reassigns every field from
        /// createServerMirrorParameter and attaches listeners again. SetupParametersIfNeeded is the
        /// guarded entry point.
        /// </summary>
        public void SetupParameters()
        {
            ParameterMaker pm = ParameterMaker.sGet();

            // The whole creation sequence shares one try. An exception at any step leaves that
            // field and every later one null; the catch reports it, and execution still continues
            // to the trigger calls.
            try
            {
                // Each cast assumes the server parameter has the matching value type. A mismatch
                // throws InvalidCastException, which the catch below reports.
                pulseCentral = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.Central", ParameterType.CLIENT_HELPER);
                // Every pulse field, base and limited, feeds the same Pulses_Changed. Any single
                // site change therefore produces both complete snapshots.
                pulseCentral.AddValueListener(this.Pulses_Changed);
                pulseRightLeg = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.RightLeg", ParameterType.CLIENT_HELPER);
                pulseRightLeg.AddValueListener(this.Pulses_Changed);
                pulseLeftLeg = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.LeftLeg", ParameterType.CLIENT_HELPER);
                pulseLeftLeg.AddValueListener(this.Pulses_Changed);
                pulseRightFoot = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.RightFoot", ParameterType.CLIENT_HELPER);
                pulseRightFoot.AddValueListener(this.Pulses_Changed);
                pulseLeftFoot = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.LeftFoot", ParameterType.CLIENT_HELPER);
                pulseLeftFoot.AddValueListener(this.Pulses_Changed);
                pulseRightArm = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.RightArm", ParameterType.CLIENT_HELPER);
                pulseRightArm.AddValueListener(this.Pulses_Changed);
                pulseLeftArm = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.LeftArm", ParameterType.CLIENT_HELPER);
                pulseLeftArm.AddValueListener(this.Pulses_Changed);
                pulseRightHand = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.RightHand", ParameterType.CLIENT_HELPER);
                pulseRightHand.AddValueListener(this.Pulses_Changed);
                pulseLeftHand = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.LeftHand", ParameterType.CLIENT_HELPER);
                pulseLeftHand.AddValueListener(this.Pulses_Changed);
                pulseFemoral = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.Femoral", ParameterType.CLIENT_HELPER);
                pulseFemoral.AddValueListener(this.Pulses_Changed);
                pulseNeck = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.Neck", ParameterType.CLIENT_HELPER);
                pulseNeck.AddValueListener(this.Pulses_Changed);
                pulseUmbilical = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.Umbilical", ParameterType.CLIENT_HELPER);
                pulseUmbilical.AddValueListener(this.Pulses_Changed);

				////// adjusted
                _PulseAdjustedCentral = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseCentral.Name + ".Limited", ParameterType.CLIENT_HELPER);
                // The limited parameters are named from the base parameter's Name plus ".Limited".
                // Reading Name on a base field that was not created would throw into the catch.
                _PulseAdjustedCentral.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedRightLeg = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseRightLeg.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedRightLeg.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedLeftLeg = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseLeftLeg.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedLeftLeg.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedRightFoot = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseRightFoot.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedRightFoot.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedLeftFoot = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseLeftFoot.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedLeftFoot.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedRightArm = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseRightArm.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedRightArm.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedLeftArm = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseLeftArm.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedLeftArm.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedRightHand = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseRightHand.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedRightHand.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedLeftHand = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseLeftHand.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedLeftHand.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedFemoral = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseFemoral.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedFemoral.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedNeck = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseNeck.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedNeck.AddValueListener(this.Pulses_Changed);
                _PulseAdjustedUmbilical = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, this.pulseUmbilical.Name + ".Limited", ParameterType.CLIENT_HELPER);
                _PulseAdjustedUmbilical.AddValueListener(this.Pulses_Changed);

                silencePulses = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.Silence", ParameterType.CLIENT_HELPER);
                // Only this parameter feeds SilencePulses_Changed, which passes its boolean
                // straight through without a snapshot.
                silencePulses.AddValueListener(this.SilencePulses_Changed);

                enablePulseRules = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pulses.EnablePulseRules", ParameterType.CLIENT_HELPER);
                enablePulseRules.AddValueListener(this.PulseRules_Changed);

                lowerPortBleedingValue = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.LowerPortRate_Percent", ParameterType.CLIENT_HELPER);
                // The six port parameters, the uterus rate, blood loss, the two tank values, blood
                // flow and hasBleeding all feed Bleeding_Changed, which sends every bleeding value
                // together.
                lowerPortBleedingValue.AddValueListener(this.Bleeding_Changed);
                lowerPortBleedingEnable = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.LowerPortEnabled", ParameterType.CLIENT_HELPER);
                lowerPortBleedingEnable.AddValueListener(this.Bleeding_Changed);
                lowerPortIsVenous = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.LowerPortBleedingType", ParameterType.CLIENT_HELPER);
                lowerPortIsVenous.AddValueListener(this.Bleeding_Changed);
                upperPortBleedingValue = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UpperPortRate_Percent", ParameterType.CLIENT_HELPER);
                upperPortBleedingValue.AddValueListener(this.Bleeding_Changed);
                upperPortBleedingEnable = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UpperPortEnabled", ParameterType.CLIENT_HELPER);
                upperPortBleedingEnable.AddValueListener(this.Bleeding_Changed);
                upperPortIsVenous = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UpperPortBleedingType", ParameterType.CLIENT_HELPER);
                upperPortIsVenous.AddValueListener(this.Bleeding_Changed);

                uterusBleedingMlPerMin = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.UterusBleedingRate_mlPerMinute", ParameterType.CLIENT_HELPER);
                uterusBleedingMlPerMin.AddValueListener(this.Bleeding_Changed);
                bloodLossMl = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Bleeding.AccumulatedBloodLoss_ml", ParameterType.CLIENT_HELPER);
                bloodLossMl.AddValueListener(this.Bleeding_Changed);
                // The tank parameters use plain names rather than the "Zalrevel.Response" prefix,
                // so the name strings must match the server exactly.
                bloodTankLossMl = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "accumulatedBloodVolume", ParameterType.CLIENT_HELPER);
                bloodTankLossMl.AddValueListener(this.Bleeding_Changed);
                filledBloodTankVolumeMl = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "filledBloodVolume_ml", ParameterType.CLIENT_HELPER);
                filledBloodTankVolumeMl.AddValueListener(this.Bleeding_Changed);
                bloodFlow = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "MeasuredBloodFlow", ParameterType.CLIENT_HELPER);
                bloodFlow.AddValueListener(this.Bleeding_Changed);
                bleedingRateFactor = (ParameterVariableInteger)pm.createServerMirrorParameter(ParameterListName, "bleedingRateHardwareFactor", ParameterType.USER_EDIT);
                // Goes to BleedingFactorChanged rather than Bleeding_Changed, so a factor change
                // does not resend the bleeding snapshot.
                bleedingRateFactor.AddValueListener(this.BleedingFactorChanged);
                hasBleeding = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "MM hasBleeding", ParameterType.CLIENT_HELPER);
                hasBleeding.AddValueListener(this.Bleeding_Changed);
                // No value listener: this parameter is only fired from the BloodTankStartVolumeMl
                // setter.
                resetBloodVolume = (ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "resetBloodVolume", ParameterType.CLIENT_HELPER);

                secretionEyes = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Eyes", ParameterType.CLIENT_HELPER);
                // Eight parameters, including hasFluids, feed SecretionsChanged, which rebuilds
                // the cached snapshot from all of them on every change.
                secretionEyes.AddValueListener(this.SecretionsChanged);
                secretionSweatAmount = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.SweatAmount", ParameterType.CLIENT_HELPER);
                secretionSweatAmount.AddValueListener(this.SecretionsChanged);
                secretionEars = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Ears", ParameterType.CLIENT_HELPER);
                secretionEars.AddValueListener(this.SecretionsChanged);
                secretionNose = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Nose", ParameterType.CLIENT_HELPER);
                secretionNose.AddValueListener(this.SecretionsChanged);
                secretionMouth = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Mouth", ParameterType.CLIENT_HELPER);
                secretionMouth.AddValueListener(this.SecretionsChanged);
                secretionFroth = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Froth", ParameterType.CLIENT_HELPER);
                secretionFroth.AddValueListener(this.SecretionsChanged);
                urineFlowType = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Secretions.Urine", ParameterType.CLIENT_HELPER);
                urineFlowType.AddValueListener(this.SecretionsChanged);
                hasFluids = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "MM hasFluids", ParameterType.CLIENT_HELPER);
                hasFluids.AddValueListener(this.SecretionsChanged);

                currentConvulsionType = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Convulsions.Type", ParameterType.CLIENT_HELPER);
                // Convulsion, fontanelle, torso motion and muscle tone each have their own
                // listener and event, so a change to one does not resend the others.
                currentConvulsionType.AddValueListener(this.ConvulsionChange);

                fontanelles = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Fontanelle.IsFull", ParameterType.CLIENT_HELPER);
                fontanelles.AddValueListener(this.FontanellesChange);

                torsoMotionValue = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.TorsoMotion_Percent", ParameterType.CLIENT_HELPER);
                torsoMotionValue.AddValueListener(this.TorsoMotionChange);

                currentMuscleToneValue = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.MuscleTone.Type", ParameterType.CLIENT_HELPER);
                currentMuscleToneValue.AddValueListener(this.MuscleToneChange);

                currentLimpHeadValue = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, LimpHeadResponse, ParameterType.CLIENT_HELPER);
                // The name is taken from the public LimpHeadResponse field at this moment; the
                // same applies to HeadSeizuresResponse below.
                currentLimpHeadValue.AddValueListener(this.LimpHeadChange);

                currentHeadSeizuresValue = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, HeadSeizuresResponse, ParameterType.CLIENT_HELPER);
                currentHeadSeizuresValue.AddValueListener(this.HeadSeizuresChange);

                lidStatus = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Eyes.EyelidStatus", ParameterType.CLIENT_HELPER);
                // lidStatus and blinkSignal get listeners, but blinkSignalOverride does not, so
                // writes to the override alone never reach UpdateEyesSeizure.
                lidStatus.AddValueListener(OnEyeLidChanged);
                blinkSignalOverride = (ParameterVariableInteger)pm.createServerMirrorParameter(ParameterListName, "overrideBlinkingFrequenzy", ParameterType.USER_EDIT);
                blinkSignal = (ParameterVariableInteger)pm.createServerMirrorParameter(ParameterListName, "blinkingFrequenzy", ParameterType.USER_EDIT);
                blinkSignal.AddValueListener(OnBlinkRateChanged);

                uterusTone = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, Enumerations.AllResponsesEnumToString(Enumerations.AllResponsesEnum.Zalrevel_Response_UterusTone), ParameterType.CLIENT_HELPER);
                // The target tone, actual tone and massage response all feed BoggyUterusChange,
                // which reports the three together.
                uterusTone.AddValueListener(this.BoggyUterusChange);

                uterusActualTone = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.Pregnant.ActualUterusTone", ParameterType.CLIENT_HELPER);
                uterusActualTone.AddValueListener(this.BoggyUterusChange);

                uterusMassageResponse = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, Enumerations.AllResponsesEnumToString(Enumerations.AllResponsesEnum.Zalrevel_Response_UterusMassageResponse), ParameterType.CLIENT_HELPER);
                uterusMassageResponse.AddValueListener(this.BoggyUterusChange);

                currentSeizureIntensity_Percent = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.SeizureIntensity_Percent", ParameterType.CLIENT_HELPER);
                // The listener is attached only when the created parameter is non-null. A null
                // result leaves the property at its 0 fallback.
                if (currentSeizureIntensity_Percent != null) currentSeizureIntensity_Percent.AddValueListener(this.SeizureIntensity_PercentChange);

                // this is kinda lame but the Enlarged Liver part was added after the enabled/disabled in the branch.
                if (ManikinCapabilitiesModel.get().HasFeature(Enumerations.AllResponsesEnum.EnlargedLiver, SessionManager.get().ManikinType))
                {
                    // Created only when the capability model reports the feature for the current
                    // manikin type. Otherwise the field stays null, EnlargedLiver reads false,
                    // writes are ignored, and EnlargedLiverChange is still triggered below.
                    enlargedLiver = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Liver.IsEnlarged", ParameterType.CLIENT_HELPER);
                    enlargedLiver.AddValueListener(this.EnlargedLiverChange);
                }

                enableCapillaryRefill = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CapillaryRefillTime.Enabled", ParameterType.CLIENT_HELPER);
                // The enable flag has its own handler, while both times share
                // CapillaryRefillTimeChange; both handlers build the same three-value event args.
                enableCapillaryRefill.AddValueListener(this.EnableCapillaryRefillChange);
                capillaryRefillTimeSternum = (ParameterDocValue<double>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CapillaryRefillTime.Sternum_Seconds", ParameterType.CLIENT_HELPER);
                capillaryRefillTimeSternum.AddValueListener(this.CapillaryRefillTimeChange);
                capillaryRefillTimeLeftHand = (ParameterDocValue<double>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CapillaryRefillTime.LeftHand_Seconds", ParameterType.CLIENT_HELPER);
                capillaryRefillTimeLeftHand.AddValueListener(this.CapillaryRefillTimeChange);
            }
            catch (Exception e)
            {
                //Wait for the server to start and register;
                ClientWarningManager.get().reportException(e);
            }

            //trigger changes
            Pulses_Changed(this, null);
            // These calls run even when the try above failed part-way. Try-wrapped methods report
            // a NullReferenceException from an uncreated field. SilencePulses_Changed and
            // PulseRules_Changed have no try, so with a subscriber and a null field the exception
            // leaves SetupParameters.
            SecretionsChanged(this, null);
            Bleeding_Changed(this, null);
            ConvulsionChange(this, null);
            BleedingFactorChanged(this, null);
            FontanellesChange(this, null);
            EnlargedLiverChange(this, null);
            CapillaryRefillTimeChange(this, null);
            TorsoMotionChange(this, null);
            MuscleToneChange(this, null);
            SeizureIntensity_PercentChange(this, null);
            BoggyUterusChange(this, null);
            SilencePulses_Changed(this, null);
            PulseRules_Changed(this, null);
            // The blink call runs before the lid call. Together they clear both local eye flags,
            // so the lid call is the one that can raise EyeSeizuresChange with the starting state.
            OnBlinkRateChanged(this, null);
            OnEyeLidChanged(this, null);
        }

        /// <summary>
        /// Returns without building args when nothing is subscribed. Exceptions from the getter or
        /// any handler are reported instead of propagated; as with any multicast delegate, a
        /// handler that throws stops the handlers after it for this change.
        /// </summary>
        protected void ConvulsionChange(object sender, EventArgs args)
        {
            if (ConvulsionChangedFromServer != null)
            {
                try
                {
                    ConvulsionChangedFromServer(this, new ConvulsionEventArgs(
                        CurrentConvulsionType
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event ConvulsionChangeHandler ConvulsionChangedFromServer;

		/// <summary>
		/// Sends TorsoMotionValue, which is 0 when the parameter is missing, using the same
		/// subscriber check and exception reporting as ConvulsionChange.
		/// </summary>
		protected void TorsoMotionChange(object sender, EventArgs args)
        {
            if(TorsoMotionChangedFromServer != null)
            {
                try
                {
                    TorsoMotionChangedFromServer(this, new TorsoMotionEventArgs(TorsoMotionValue));
                }
                catch(Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event TorsoMotionChangeHandler TorsoMotionChangedFromServer;

		/// <summary>
		/// Sends the muscle tone text unchanged; a missing parameter arrives as an empty string.
		/// </summary>
		protected void MuscleToneChange(object sender, EventArgs args)
        {
            if (MuscleToneChangedFromServer != null)
            {
                try
                {
                    MuscleToneChangedFromServer(this, new MuscleToneEventArgs(
                        CurrentMuscleToneValue
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event MuscleToneChangeHandler MuscleToneChangedFromServer;

		/// <summary>
		/// Sends CurrentLimpHeadValue, so its true-when-missing fallback would also show up in the
		/// event args.
		/// </summary>
		protected void LimpHeadChange(object sender, EventArgs args)
        {
            if (LimpHeadChangedFromServer != null)
            {
                try
                {
                    LimpHeadChangedFromServer(this, new BoolEventArgs(
                        CurrentLimpHeadValue
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event LimpHeadChangeHandler LimpHeadChangedFromServer;

        /// <summary>
        /// Raised only from the head seizure parameter's listener. SetupParameters does not call it
        /// directly.
        /// </summary>
        protected void HeadSeizuresChange(object sender, EventArgs args)
        {
            if (HeadSeizuresChangedFromServer != null)
            {
                try
                {
                    HeadSeizuresChangedFromServer(this, new BoolEventArgs(
                        CurrentHeadSeizuresValue
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event HeadSeizuresChangeHandler HeadSeizuresChangedFromServer;

        /// <summary>
        /// Called from UpdateEyesSeizure only after both eye listeners have run since the last
        /// local write. The args read the getter, so they reflect the twitch-and-override-4 test at
        /// the moment of raising.
        /// </summary>
        protected void EyeSeizuresChange(object sender, EventArgs args)
        {
            if (EyeSeizuresChangedFromServer != null)
            {
                try
                {
                    EyeSeizuresChangedFromServer(this, new BoolEventArgs(CurrentEyeSeizuresValue));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event EyeSeizuresChangeHandler EyeSeizuresChangedFromServer;

        /// <summary>
        /// Bundles the massage response, target tone and actual tone. Missing parameters show up as
        /// NoContraction and 100.
        /// </summary>
        protected void BoggyUterusChange(object sender, EventArgs args)
        {
            if (BoggyUterusChangedFromServer != null)
            {
                try
                {
                    BoggyUterusChangedFromServer(this, new UterusEventArgs(UterusMassageResponse, UterusTone, UterusActualTone));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event BoggyUterusChangeHandler BoggyUterusChangedFromServer;

        /// <summary>
        /// Sends the intensity percent, which is 0 when the parameter is missing.
        /// </summary>
        protected void SeizureIntensity_PercentChange(object sender, EventArgs args)
        {
            if (SeizureIntensity_PercentChangedFromServer != null)
            {
                try
                {
                    SeizureIntensity_PercentChangedFromServer(this, new SeizureIntensity_PercentEventArgs(
                        CurrentSeizureIntensity_Percent
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event SeizureIntensity_PercentChangeHandler SeizureIntensity_PercentChangedFromServer;

        /// <summary>
        /// Here the subscriber check sits inside the try. The args carry no value, so subscribers
        /// read Fontanelles themselves.
        /// </summary>
        protected void FontanellesChange(object sender, EventArgs args)
        {
            try
            {
                if (FontanellesChangedFromServer != null)
                    FontanellesChangedFromServer(this, new EventArgs());
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }
        public event EventHandler FontanellesChangedFromServer;

        /// <summary>
        /// Raised from setup even when the liver parameter was not created; subscribers then read
        /// EnlargedLiver as false.
        /// </summary>
        protected void EnlargedLiverChange(object sender, EventArgs args)
        {
            try
            {
                if (EnlargedLiverChangedFromServer != null)
                    EnlargedLiverChangedFromServer(this, new EventArgs());
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }
        public event EventHandler EnlargedLiverChangedFromServer;

        #region CapillaryRefill

        /// <summary>
        /// Builds the same args as CapillaryRefillTimeChange, so the enable flag and both times
        /// always arrive together. Missing parameters show up as false and 0 seconds.
        /// </summary>
        protected void EnableCapillaryRefillChange(object sender, EventArgs args)
        {
            if (CapillaryRefillTimeChangedFromServer != null)
            {
                try
                {
                    CapillaryRefillTimeChangedFromServer(this, new CapillaryRefillTimeEventArgs(
                        EnableCapillaryRefill,
                        CapillaryRefillTimeSternum,
                        CapillaryRefillTimeLeftHand
                    ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        protected void CapillaryRefillTimeChange(object sender, EventArgs args)
        {
            if (CapillaryRefillTimeChangedFromServer != null)
            {
                try
                {
                    CapillaryRefillTimeChangedFromServer(this, new CapillaryRefillTimeEventArgs(
                        EnableCapillaryRefill,
                        CapillaryRefillTimeSternum,
                        CapillaryRefillTimeLeftHand
                        ));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event CapillaryRefillTimeChangeHandler CapillaryRefillTimeChangedFromServer;
        public delegate void CapillaryRefillTimeChangeHandler(object sender, CapillaryRefillTimeEventArgs args);
        #endregion

        /// <summary>
        /// Refreshes currentSecretions before raising, so handlers that read CurrentSecretionsValue
        /// during the call see the same snapshot they received.
        /// </summary>
        protected void SecretionsChanged(object sender, EventArgs args)
        {
            if (SecretionsChangeFromServer != null)
            {
                try
                {
                    // Values are passed positionally in this order: eyes, sweat enabled, ears,
                    // nose, mouth, froth, urine text, hasFluids, sweat amount. Swapping
                    // neighbouring booleans would still compile but would assign them to the wrong
                    // fields.
                    currentSecretions = new SecretionsEventArgs(SecretionEyes, SecretionSweatEnabled, SecretionEars, SecretionNose, SecretionMouth, SecretionFroth, UrineFlowType, HasFluids, SecretionSweatAmount);
                    SecretionsChangeFromServer(this, currentSecretions);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event SecretionsChangeHandler SecretionsChangeFromServer;

        /// <summary>
        /// Both snapshots are built when the event is raised, so one site change yields all twelve
        /// base and twelve limited values. The arguments run central, neck, femoral, then the leg,
        /// foot, arm and hand pairs with left before right, then umbilical, which is not the field
        /// order.
        /// </summary>
        protected void Pulses_Changed(object sender, EventArgs args)
        {
            if (PulsesChangedFromServer != null)
            {
                try
                {
                    PulsesChangedFromServer(this,
                        new PulseEventArgs(PulseCentral, PulseNeck, PulseFemoral,
                            PulseLeftLeg, PulseRightLeg, PulseLeftFoot, PulseRightFoot,
                            PulseLeftArm, PulseRightArm, PulseLeftHand, PulseRightHand, PulseUmbilical),
                        new PulseEventArgs(PulseAdjustedCentral, PulseAdjustedNeck, PulseAdjustedFemoral,
                            PulseAdjustedLeftLeg, PulseAdjustedRightLeg, PulseAdjustedLeftFoot, PulseAdjustedRightFoot,
                            PulseAdjustedLeftArm, PulseAdjustedRightArm, PulseAdjustedLeftHand, PulseAdjustedRightHand, PulseAdjustedUmbilical)
                    );
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event PulseChangeHandler PulsesChangedFromServer;

        public event Action<bool> SilencePulsesUpdate;
        /// <summary>
        /// Passes the raw boolean with no try. Exceptions from the read or from subscribers reach
        /// the caller, which is the parameter's listener or SetupParameters.
        /// </summary>
        protected void SilencePulses_Changed(object sender, EventArgs args)
        {
            if (SilencePulsesUpdate != null)
            {
                SilencePulsesUpdate(silencePulses.paramValue);
            }

        }

        public event Action<bool> PulseRulesUpdate;
        /// <summary>
        /// Passes the raw boolean without a try, the same as SilencePulses_Changed, so exceptions
        /// reach the caller.
        /// </summary>
        protected void PulseRules_Changed(object sender, EventArgs args)
        {
            if (PulseRulesUpdate != null)
            {
                PulseRulesUpdate(enablePulseRules.paramValue);
            }
        }

        /// <summary>
        /// Also called directly from the BloodTankStartVolumeMl setter. Getters without null checks
        /// throw when their parameter is missing, and that exception is reported here rather than
        /// reaching the caller.
        /// </summary>
        protected void Bleeding_Changed(object sender, EventArgs args)
        {
            if (BleedingChangedFromServer != null)
            {
                try
                {
                    BleedingChangedFromServer(this,
                        new BleedingEventArgs(LowerPortBleedingEnable, UpperPortBleedingEnable,
                            LowerPortBleedingValue, UpperPortBleedingValue,
                            LowerPortIsVenous, UpperPortIsVenous,
                            BloodFlow, HasBleeding, UterusBleedingMlPerMin,
                            BloodLossMl, BloodTankLossMl, BloodTankStartVolumeMl
                        )
                    );
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event BleedingChangeHandler BleedingChangedFromServer;
        /// <summary>
        /// Sends the factor widened to long. If bleedingRateFactor is null, the property read
        /// throws and the exception is reported here.
        /// </summary>
        protected void BleedingFactorChanged(object sender, EventArgs args)
        {
            if (BleedingFactorChangedFromServer != null)
            {
                try
                {
                    BleedingFactorChangedFromServer(this, this.BleedingRateFactor);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        public event BleedingFactorChangeHandler BleedingFactorChangedFromServer;

        /// <summary>
        /// Re-raises eight events with the current values: secretions, uterus, pulses, bleeding,
        /// convulsions, fontanelles, enlarged liver and capillary refill. The other events are not
        /// raised here, so their subscribers keep whatever they last received.
        /// </summary>
        public void ResendServerChanges()
        {
            //for after publish
            SecretionsChanged(this, null);
            BoggyUterusChange(this, null);
            Pulses_Changed(this, null);
            Bleeding_Changed(this, null);
            ConvulsionChange(this, null);
            FontanellesChange(this, null);
            EnlargedLiverChange(this, null);            
            CapillaryRefillTimeChange(this, null);
        }
    }
}
