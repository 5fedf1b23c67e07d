/*
 * Keeps one shared client-side mirror of the server's airway and respiration parameters and turns
 * their changes into .NET events for the user interface. SetupParameters must run before the
 * property accessors are used: it creates each parameter through the parameter factory, attaches a
 * listener, and then pushes current values to any subscribers. Each listener funnels into a
 * protected On... method, which raises the matching event inside a try block and reports
 * subscriber exceptions to ClientWarningManager. Writes go the other way, through property setters
 * and trigger methods that set or fire the server parameters. Helper methods map compliance,
 * resistance and obstruction values to display indices, and two converters turn lung volumes and
 * breathing direction into breath animation steps.
 */
namespace FensaRel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using NetClientLib;
    using NetDataLib;
    using NetParamLibCS;
    using ObsaVex;

    using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
    using Zalrevel.ManikinCapabilitiesHelper;
    using static Zalrevel.ScenarioFileLib.Enumerations;

    /// <summary>
    /// This is a singleton class that handles all the communication with the server concernding the LUNG_TAB.
    /// </summary>
    public class AirwayStatusManager
    {
        #region fields

        /// <summary>
        /// Created lazily by Instance on first access and never reassigned anywhere else in the
        /// class, so one instance serves the whole process.
        /// </summary>
        private static AirwayStatusManager obj = null;

        /// <summary>
        /// Computed once during type initialization, before the constructor runs; every parameter
        /// created in SetupParameters is looked up in this one list.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        /// <summary>
        /// All parameter fields start null and are assigned only in SetupParameters. Getters that
        /// dereference them without a null check throw a NullReferenceException until setup has
        /// created them.
        /// </summary>
        private ParameterDocValue<int> lungRecruitmentParam = null;
        private ParameterDocValue<int> lungRecruitmentParam2 = null;
        private ParameterDocValue<bool> lungRecruitmentFlag = null;

        private ParameterDocValue<int> complianceParam = null;
        private ParameterDocValue<int> resistanceLeftParam = null;
        private ParameterDocValue<int> resistanceRightParam = null;

        private ParameterDocValue<string> pneumothoraxLeftParam = null;
        private ParameterDocValue<string> pneumothoraxRightParam = null;

		private ParameterDocValue<bool> laryngospasmDeprecatedParam = null;
        private ParameterDocValue<int> laryngospasmParam = null;

        private ParameterDocValue<bool> pharyngObstructParam = null;
        private ParameterDocValue<int> tongueEdemaParam = null;
        private ParameterDocValue<int> stomaParam = null;

        private ParameterDocValue<bool> cervicalMotionParam = null;
        private ParameterDocValue<bool> trismusParam = null;
        private ParameterDocValue<bool> fbaoParam = null;
		
        private ParameterDocValue<bool> airFlowBlockedParam = null;
        private ParameterVariableDouble stomachDecompressionParam = null;
        private ParameterDocEventBool stomachInflationDetectedParam = null;
        private ParameterDocValue<bool> rightStemIntubationDetectedParam = null;
        private ParameterVariableInteger bagMaskVentilationRunningParam = null;  
		
        private ParameterDocValue<int> externalLungMode = null;

        private ParameterDocValue<bool> co2ExhalationParam = null;
        private ParameterVariableDouble upperObstructionParam = null;
        private ParameterVariableDouble resistanceParam = null;

        private ParameterVariableEnum breathingDirectionParam = null;
        /// <summary>
        /// Together with LastLowRespRateTime, this records when the respiration rate most recently
        /// entered the range above 40 and the range at or below it. OnRespRateChange keeps the pair
        /// up to date, and both start at construction time.
        /// </summary>
        public DateTime LastHighRespRateTime = DateTime.Now;
        public DateTime LastLowRespRateTime = DateTime.Now;
        private ParameterVariableDouble respRateParam = null;
        private ParameterVariableDouble overrideRespRateParam = null;
        private ParameterDocValue<int> spontaneousBreathVolumeLeft = null;
        private ParameterDocValue<int> spontaneousBreathVolumeRight = null;
        private ParameterVariableInteger vLungLeftParam = null;
        private ParameterVariableInteger vLungRightParam = null;
        /// <summary>
        /// Holds the locally computed assisted-ventilation state. It is true while either
        /// ventilation volume exceeds the manikin-specific threshold, and it is flipped only in
        /// VentilationVolumeChanged, never read from the server.
        /// </summary>
        private bool hasAssistedVentilation = false;
        /// <summary>
        /// Delays the report that ventilation has stopped. After assisted ventilation starts, a
        /// false state is sent only once this one-second timer has ticked.
        /// </summary>
        private Timer assistedVentTimer = null;
        /// <summary>
        /// Set by the timer tick and cleared whenever assisted ventilation starts. While it is
        /// true, a drop in ventilation is reported at once instead of waiting for the tick.
        /// </summary>
        private bool assistedVentTimerTimeout = false;

        private ParameterVariableEnum bagMaskVentilationDirection = null;
        private ParameterVariableDouble airwayObstructionNoLimit = null;
        private ParameterVariableDouble airwayObstructionSevereLimit = null;
        private ParameterVariableDouble airwayObstructionMaximalLimit = null;

        /// <summary>
        /// Shared by every caller of the compliance converters. The list starts empty and the
        /// converters only read it, so while it is empty they return fixed fallback values.
        /// </summary>
        public static List<int> complianceRange = new List<int>();
        /// <summary>
        /// Shared by every caller of the resistance converters. With the list empty, the
        /// value-to-index converter returns 1 and the index-to-value converter returns 0.
        /// </summary>
        public static List<int> resistanceRange = new List<int>();

        private ParameterDocEvent cantVentilateDocEvent = null;
        private ParameterDocEvent cantIntubateDocEvent = null;
        private ParameterDocEvent pneumothoraxWithResistanceDocEvent = null;
        private ParameterDocEvent pneumothoraxWithResistanceLeftDocEvent = null;
        private ParameterDocEvent pneumothoraxWithResistanceRightDocEvent = null;

        private ParameterDocEventBool scenarioStartedDoc = null;
        private ParameterDocEvent resetAllDocEvent = null;

        private ParameterDocValue<bool> tongueFallback = null;

        /// <summary>
        /// Public, so callers can read or write the preset number directly. presetSelectionChanged
        /// casts its int value to AirwayPresetEnum.
        /// </summary>
        public ParameterDocValue<int> presetSelectionDoc = null;

        private ParameterDocValue<string> breathingPattern = null;
        private ParameterDocValue<string> chestRise = null;

        private ParameterDocValue<bool> stomachDistentionEnabledParam = null;
        private ParameterDocEvent stomachDistentionReleaseAirActionParam = null;
        private ParameterDocEvent stomachDistentionFillAirActionParam = null;

        #endregion

        #region delegates, events

        /// <summary>
        /// Handles changes of airway issues.
        /// </summary>
        public event AirwayIssueChangeHandler AirwayIssueChange;

        public delegate void AirwayIssueChangeHandler(object sender, AirwayIssueEventArgs args);

        /// <summary>
        /// Handles changes of lung recruitment.
        /// </summary>
        public event Action<int> LungRecruitmentChange;
        /// <summary>
        /// Raised only when the second recruitment parameter changes on the server. SetupParameters
        /// sends no initial value for it, unlike LungRecruitmentChange and
        /// LungRecruitmentFlagChange.
        /// </summary>
        public event Action<int> LungRecruitment2Change;
        public event Action<bool> LungRecruitmentFlagChange;

        /// <summary>
        /// Handles changes of compliance and resistance.
        /// </summary>
        public event ResistanceComplianceChangeHandler ResistanceComplianceChange;

        public delegate void ResistanceComplianceChangeHandler(object sender, ResistanceComplianceEventArgs args);

        /// <summary>
        /// Handles changes of upper obstruction and resistance parameters.
        /// </summary>
        public event ObstructionResistanceChangeHandler ObstructionResistanceChange;

        public delegate void ObstructionResistanceChangeHandler(object sender, ObstructionResistanceEventArgs args);
        /// <summary>
        ///  Handles changes in  breathanimation depending on ventilation and spontalent volume.
        /// </summary>
        public event BreathAnimationStepChangeHandler BreathAnimationStepChange;

        public delegate void BreathAnimationStepChangeHandler(object sender,  int step);

        public event BreathAnimationStepChangeHandler VentilationAnimationStepChange;

        /// <summary>
        /// Handles changes of stomach decompression parameter.
        /// </summary>
        public event StomachDistentionChangeHandler StomachDistentionChange;

        public delegate void StomachDistentionChangeHandler(object sender, double stomachDistention);

        /// <summary>
        /// Handles changes of stomach inflation detected parameter.
        /// </summary>
        public event StomachInflationDetectedChangeHandler StomachInflationDetectedChange;

        public delegate void StomachInflationDetectedChangeHandler(object sender, bool stomachInflation);

        /// <summary>
        /// Hanldes changes of right stem intubation detected parameter.
        /// </summary>
        public event RightStremIntubationDetectedChangeHandler RightStemIntubationDetectedChange;

        public delegate void RightStremIntubationDetectedChangeHandler(object sender, bool rightStemIntubation);

        /// <summary>
        /// Handles changes of bag mask ventilation running parameter.
        /// </summary>
        public event BagMaskVentilationRunningChangeHandler BagMaskVentilationRunningChange;

        public delegate void BagMaskVentilationRunningChangeHandler(object sender, bool bagMaskVentiationRunning);

        /// <summary>
        /// Handles changes of respiration rate parameter.
        /// </summary>
        public event RespRateChangeHandler RespRateChange;

        public delegate void RespRateChangeHandler(object sender, double respRate);

        /// <summary>
        /// Handles changes of co2 exhalation parameter.
        /// </summary>
        public event CO2ExhalationChangeHandler CO2ExhalationChange;

        public delegate void CO2ExhalationChangeHandler(object sender, bool co2Exhalation);

        /// <summary>
        /// Handles changes to AirFlowBlocked parameter.
        /// </summary>
        public event AirFlowBlockedChangeHandler AirFlowBlockedChanged;
        public delegate void AirFlowBlockedChangeHandler(object sender, bool blocked);

        public event Action<int> StomaChanged;

        
        /// <summary>
        /// Raised only when the Scenario Started value changes to false, never on a change to true;
        /// see ScenarioStartedDocChanged.
        /// </summary>
        public event PrepareForNewSessionHandler PrepareForNewSessionChangedEvent;

        public delegate void PrepareForNewSessionHandler();

        /// <summary>
        /// Fired when can't ventilate docEvent come in from server.
        /// </summary>
        public event EventHandler CantVentilateDocFired;

        /// <summary>
        /// Fired when can't intubate docEvent come in from server.
        /// </summary>
        public event EventHandler CantIntubateDocFired;

        /// <summary>
        /// Fired when pneumothorax with resistance docEvent come in from server.
        /// </summary>
        public event EventHandler PneumothoraxWithResistanceDocFired;

        /// <summary>
        /// Fired when pneumothorax with resistance left docEvent come in from server.
        /// </summary>
        public event EventHandler PneumothoraxWithResistanceLeftDocFired;

        /// <summary>
        /// Fired when pneumothorax with resistance right docEvent come in from server.
        /// </summary>
        public event EventHandler PneumothoraxWithResistanceRightDocFired;

        /// <summary>
        /// Fired when reset all docEvent come in from server.
        /// </summary>
        public event EventHandler ResetAllDocFired;

        /// <summary>
        /// Fired when the breathing pattern value change
        /// </summary>
        public event EventHandler BreathingPatternChange;

        /// <summary>
        /// Fired when the chest rise value change
        /// </summary>
        public event EventHandler ChestRiseChange;

        #region SAPS

        public delegate void tongueFallbackChangedEventHandler(object sender, bool isChecked);
        /// <summary>
        /// Raised from two methods with the same current tongue fallback value. Because setup calls
        /// both, subscribers receive the initial state twice.
        /// </summary>
        public event tongueFallbackChangedEventHandler tongueFallbackChangedEvent;


        public delegate void presetChangedEventHandler(object sender, AirwayPresetEnum val);
        /// <summary>
        /// Subscribers receive the preset on every server change of the selection parameter and
        /// once at the end of SetupParameters.
        /// </summary>
        public event presetChangedEventHandler presetChangedEvent;

        public delegate void stomachDistentionEnabledChangedHandler(object sender, bool val);
        public event stomachDistentionEnabledChangedHandler stomachDistentionEnabledChangedEvent;

        public delegate void stomachDistentionReleaseAirEventHandler(object sender);
        public event stomachDistentionReleaseAirEventHandler stomachDistentionReleaseAirEvent;

        public delegate void stomachDistentionFillAirEventHandler(object sender);
        public event stomachDistentionFillAirEventHandler stomachDistentionFillAirEvent;
#endregion
        #endregion
        #region constructor, getter, setter methods

        /// <summary>
        /// this is just to meet the old code
        /// </summary>
        public static AirwayStatusManager Instance
        {
            get
            {
                // The constructor is empty, so a freshly created instance holds no parameters:
                // every field stays null until SetupParameters runs.
                if (obj == null)
                    obj = new AirwayStatusManager();
                return (obj);
            }
        }

        /// <summary>
        /// constructor; the parameters are created in SetupParameters
        /// </summary>
        private AirwayStatusManager()
        {
        }

        /// <summary>
        /// Each accessor in this group forwards to the parameter's paramValue, and each setter
        /// writes the value back to that same parameter. A getter used before SetupParameters
        /// throws, because the field is still null.
        /// </summary>
        public int LungRecruitmentParam
        {
            get { return lungRecruitmentParam.paramValue; }
            set { lungRecruitmentParam.paramValue = value; }
        }

        public int LungRecruitmentParam2
        {
            get { return lungRecruitmentParam2.paramValue; }
            set { lungRecruitmentParam2.paramValue = value; }
        }

        public bool LungRecruitmentFlag
        {
            get { return lungRecruitmentFlag.paramValue; }
            set { lungRecruitmentFlag.paramValue = value; }
        }

        public int ComplianceParam
        {
            get { return complianceParam.paramValue; }
            set { complianceParam.paramValue = value; }
        }

        public int ResistanceLeftParam
        {
            get { return resistanceLeftParam.paramValue; }
            set { resistanceLeftParam.paramValue = value; }
        }

        public int ResistanceRightParam
        {
            get { return resistanceRightParam.paramValue; }
            set { resistanceRightParam.paramValue = value; }
        }

        public string PneumothoraxLeftParam
        {
            get { return pneumothoraxLeftParam.paramValue; }
            set { pneumothoraxLeftParam.paramValue = value; }
        }

        public string PneumothoraxRightParam
        {
            get { return pneumothoraxRightParam.paramValue; }
            set { pneumothoraxRightParam.paramValue = value; }
        }

        public bool LaryngospasmDeprecatedParam
        {
            get { return laryngospasmDeprecatedParam.paramValue; }
            set { laryngospasmDeprecatedParam.paramValue = value; }
        }

        public int LaryngospasmParam
        {
            get { return laryngospasmParam.paramValue; }
            set { laryngospasmParam.paramValue = value; }
        }

        public bool PharyngObstructParam
        {
            get { return pharyngObstructParam.paramValue; }
            set { pharyngObstructParam.paramValue = value; }
        }

        public int TongueEdemaParam
        {
            get { return tongueEdemaParam.paramValue; }
            set { tongueEdemaParam.paramValue = value; }
        }

        public int StomaParam
        {
            get { return stomaParam.paramValue; }
            set { stomaParam.paramValue = value; }
        }

        public bool CervicalMotionParam
        {
            get { return cervicalMotionParam.paramValue; }
            set { cervicalMotionParam.paramValue = value; }
        }

        public bool TrismusParam
        {
            get { return trismusParam.paramValue; }
            set { trismusParam.paramValue = value; }
        }

        public bool FBAOParam
        {
            get { return fbaoParam.paramValue; }
            set { fbaoParam.paramValue = value; }
        }

        public bool AirFlowBlockedParam
        {
            get { return airFlowBlockedParam.paramValue; }
            set { airFlowBlockedParam.paramValue = value; }
        }

        public double StomachDecompressionParam
        {
            get { return stomachDecompressionParam.paramValue; }
        }

        public bool StomachInflationDetectedParam
        {
            get { return stomachInflationDetectedParam.paramValue; }
        }

        public bool RightStemIntubationDetectedParam
        {
            get { return rightStemIntubationDetectedParam.paramValue; }
        }

        /// <summary>
        /// Only an integer value of exactly 1 maps to true; 0 and every other value give false.
        /// </summary>
        public bool BagMaskVentilationRunningParam
        {
            get { return bagMaskVentilationRunningParam.paramValue == 1; }
        }

        public int ExternalLungMode
        {
            get { return externalLungMode.paramValue; }
        }

        public bool CO2ExhalationParam
        {
            get { return co2ExhalationParam.paramValue; }
            set { co2ExhalationParam.paramValue = value; }
        }

        public double UpperObstructionParam
        {
            get { return upperObstructionParam.paramValue; }
        }

        public double ResistanceParam
        {
            get { return resistanceParam.paramValue; }
        }

        /// <summary>
        /// Returns the enum member name for the current integer value. The animation converters
        /// compare this text against "inhaling" and "exhaling".
        /// </summary>
        public string BreathingDirectionParam
        {
            get { return breathingDirectionParam.GetNameByIntValue(breathingDirectionParam.paramValue); }
        }

        /// <summary>
        /// The getter reads respRate, but the setter writes the separate overrideRespRate
        /// parameter. A value just set is therefore not what the getter returns; the getter changes
        /// only when respRate itself is updated.
        /// </summary>
        public double RespRateParam
        {
            get { return respRateParam.paramValue; }
            set { overrideRespRateParam.paramValue = value; }
        }

        public int SpontaneousBreathVolumeLeft
        {
            get { return spontaneousBreathVolumeLeft.paramValue; }
        }

        public int SpontaneousBreathVolumeRight
        {
            get { return spontaneousBreathVolumeRight.paramValue; }
        }

        public int VLungLeftParam
        {
            get { return vLungLeftParam.paramValue; }
        }

        public int VLungRightParam
        {
            get { return vLungRightParam.paramValue; }
        }

        /// <summary>
        /// Used as the direction for the ventilation step in breathAnimationCombinedStepConverter,
        /// and in breathAnimationStepConverter when ventilate is true.
        /// </summary>
        public string BagMaskVentilationDirection
        {
            get { return bagMaskVentilationDirection.GetNameByIntValue(bagMaskVentilationDirection.paramValue); }
        }

        public double AirwayObstructionNoLimit
        {
            get { return airwayObstructionNoLimit.paramValue; }
        }

        public double AirwayObstructionSevereLimit
        {
            get { return airwayObstructionSevereLimit.paramValue; }
        }

        public double AirwayObstructionMaximalLimit
        {
            get { return airwayObstructionMaximalLimit.paramValue; }
        }

        public string BreathingPattern
        {
            // Unlike the accessors above, these three null-check their parameter. Before setup the
            // getters return an empty string or false, and the setters do nothing.
            get { if (breathingPattern == null) return ""; return breathingPattern.paramValue; }
            set { if (breathingPattern != null) breathingPattern.paramValue = value; }
        }

        public string ChestRise
        {
            get { if (chestRise == null) return ""; return chestRise.paramValue; }
            set { if (chestRise != null) chestRise.paramValue = value; }
        }

        public bool EnableStomachDistention
        {
            get { if (stomachDistentionEnabledParam == null) return false; return stomachDistentionEnabledParam.paramValue; }
            set { if (stomachDistentionEnabledParam != null) stomachDistentionEnabledParam.paramValue = value; }
        }

        /// <summary>
        /// Does nothing if setup has not created the release-air event parameter. Otherwise it
        /// fires that event with null arguments.
        /// </summary>
        public void StomachReleaseAir()
        {
            if (stomachDistentionReleaseAirActionParam != null)
                stomachDistentionReleaseAirActionParam.TriggerEvent(this, null);
        }

        public void StomachFillAir()
        {
            // Enables distention before triggering the inflate event, so the enabled parameter
            // already reads true when the inflate request goes out. The write is skipped if the
            // value is already true.
            if (stomachDistentionEnabledParam != null)
            {
                if (!stomachDistentionEnabledParam.paramValue)
                    stomachDistentionEnabledParam.paramValue = true;
            }

            if (stomachDistentionFillAirActionParam != null)
                stomachDistentionFillAirActionParam.TriggerEvent(this, null);
        }
        #endregion

        #region public Setup methods

        /// <summary>
        /// Setting up all the Airway relation parameters from the server.
        /// </summary>
        public void SetupParameters()
        {
            //get parameter maker
            ParameterMaker pMaker = ParameterMaker.sGet();

            // A failure inside this block is reported and stops creation of the remaining
            // parameters. The method still builds the timer and sends the initial notifications
            // below.
            try
            {
                ///////////////////////////////////////////////
                // Do not deeply nest parameter factory calls -
                // The parameter factory does NOT guard against re-entrance - this wil cause spurious null pointer exceptions getting thrown which makes program crash
                // The parameter factory (rightfully) enforces a serializability of access.
                ///////////////////////////////////////////////
                // if yield required then finish all parameter factory calls - and allow serialization of them - then report the yielded events.
                ///////////////////////////////////////////////

                try
                {
                    // The three recruitment parameters have their own try. If one of them cannot
                    // be created, the rest of this inner block is skipped and setup carries on
                    // with compliance, leaving the remaining recruitment fields null.
                    lungRecruitmentParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.OpenBreaths.MinNrOKVentsPhase1", ParameterType.MIRRORED);
                    lungRecruitmentParam.AddValueListener(new PropertyChangedEventHandler(LungRecruitmentChangedFromServer));

                    lungRecruitmentParam2 = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.OpenBreaths.MinNrOKVentsPhase2", ParameterType.MIRRORED);
                    lungRecruitmentParam2.AddValueListener(new PropertyChangedEventHandler(LungRecruitment2ChangedFromServer));

                   lungRecruitmentFlag = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(ParameterListName, "lungRecruitmentBool", ParameterType.MIRRORED);
                    lungRecruitmentFlag.AddValueListener(new PropertyChangedEventHandler(LungRecruitmentFlagChangedFromServer));
                }
                catch { /* a work around for sim3g BE back compat */ }

                // Compliance and both resistances share one listener, so a change to any of the
                // three raises ResistanceComplianceChange with all three current values.
                complianceParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.LungCompliance_Percent", ParameterType.MIRRORED);
                complianceParam.AddValueListener(new PropertyChangedEventHandler(ResistanceComplianceChangedFromServer));

                resistanceLeftParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.LungResistanceLeft_Percent", ParameterType.MIRRORED);
                resistanceLeftParam.AddValueListener(new PropertyChangedEventHandler(ResistanceComplianceChangedFromServer));
                resistanceRightParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.LungResistanceRight_Percent", ParameterType.MIRRORED);
                resistanceRightParam.AddValueListener(new PropertyChangedEventHandler(ResistanceComplianceChangedFromServer));


                // The pneumothorax sides, laryngospasm, pharyngeal obstruction, tongue edema,
                // stoma, cervical motion, trismus and FBAO all feed AirwayIssueChangedFromServer.
                // That handler rebuilds the full set of issue values on each change.
                pneumothoraxLeftParam = (ParameterDocValue<string>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.PneumothoraxLeftVer2", ParameterType.MIRRORED);
                pneumothoraxLeftParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                pneumothoraxRightParam = (ParameterDocValue<string>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.PneumothoraxRightVer2", ParameterType.MIRRORED);
                pneumothoraxRightParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));

                laryngospasmParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.Laryngospasm_Percent", ParameterType.MIRRORED);
                laryngospasmParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));

                pharyngObstructParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.PharyngealObstruction", ParameterType.MIRRORED);
                pharyngObstructParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                tongueEdemaParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.TongueEdema_Percent", ParameterType.MIRRORED);
                tongueEdemaParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                stomaParam = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.TracheostomaOpening_Percent", ParameterType.MIRRORED);
                stomaParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                cervicalMotionParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.DecreasedCervicalMotion", ParameterType.MIRRORED);
                cervicalMotionParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                trismusParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.Trismus", ParameterType.MIRRORED);
                trismusParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));
                fbaoParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.FBAO", ParameterType.MIRRORED);
                fbaoParam.AddValueListener(new PropertyChangedEventHandler(AirwayIssueChangedFromServer));

                // Each cast must match the type the factory builds for that name. A mismatch
                // throws InvalidCastException, which ends this block through the outer catch.
                stomachDecompressionParam = (ParameterVariableDouble)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "airwayStomachDecompression", ParameterType.OBSERVED);
                stomachDecompressionParam.AddValueListener(new PropertyChangedEventHandler(StomachDecompressionChangedFromServer));

                stomachInflationDetectedParam = (ParameterDocEventBool)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Stomach inflation/main", ParameterType.MIRRORED);
                stomachInflationDetectedParam.AddValueListener(new PropertyChangedEventHandler(StomachInflationDetectedChangedFromServer));

                rightStemIntubationDetectedParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "intubationMistakeBool", ParameterType.MIRRORED);
                rightStemIntubationDetectedParam.AddValueListener(new PropertyChangedEventHandler(RightStemIntubationDetectedChangedFromServer));

                co2ExhalationParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Respiration.CO2Exhalation", ParameterType.MIRRORED);
                co2ExhalationParam.AddValueListener(new PropertyChangedEventHandler(CO2ExhalationChangedFromServer));

                upperObstructionParam = (ParameterVariableDouble)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "airwayObstructionUpper", ParameterType.OBSERVED);
                upperObstructionParam.AddValueListener(new PropertyChangedEventHandler(ObstructionResistanceChangedFromServer));
                resistanceParam = (ParameterVariableDouble)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "airwayResistance", ParameterType.OBSERVED);
                resistanceParam.AddValueListener(new PropertyChangedEventHandler(ObstructionResistanceChangedFromServer));

                // No listener is attached to the two direction enums. The animation converters
                // read their current values on demand.
                breathingDirectionParam = (ParameterVariableEnum)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "breathingDirection", ParameterType.OBSERVED);

                respRateParam = (ParameterVariableDouble)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "respRate", ParameterType.OBSERVED);
                respRateParam.AddValueListener(new PropertyChangedEventHandler(RespRateChangedFromServer));
                // Has no listener and is only written, through the RespRateParam setter.
                overrideRespRateParam = (ParameterVariableDouble)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "overrideRespRate", ParameterType.OBSERVED);

                // Both spontaneous volumes and both ventilation volumes share handlers that
                // recompute one combined animation step from all four values. The ventilation
                // handler also tracks assisted ventilation.
                spontaneousBreathVolumeLeft = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "SAPS_Spontaneous_Breath_Volume_Left_Lung", ParameterType.MIRRORED);
                spontaneousBreathVolumeLeft.AddValueListener(new PropertyChangedEventHandler(SpontaneousBreathVolumeChanged));

                spontaneousBreathVolumeRight = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "SAPS_Spontaneous_Breath_Volume_Right_Lung", ParameterType.MIRRORED);
                spontaneousBreathVolumeRight.AddValueListener(new PropertyChangedEventHandler(SpontaneousBreathVolumeChanged));

                vLungLeftParam = (ParameterVariableInteger)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "VlungLeft", ParameterType.OBSERVED);
                vLungLeftParam.AddValueListener(new PropertyChangedEventHandler(VentilationVolumeChanged));

                vLungRightParam = (ParameterVariableInteger)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "VlungRight", ParameterType.OBSERVED);
                vLungRightParam.AddValueListener(new PropertyChangedEventHandler(VentilationVolumeChanged));

                bagMaskVentilationDirection = (ParameterVariableEnum)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "bagMaskVentilationDirection", ParameterType.OBSERVED);

                // The three obstruction limits have no listeners; obstructionConverter reads them
                // at call time.
                airwayObstructionNoLimit = (ParameterVariableDouble)pMaker.createServerMirrorParameter(ParameterListName, "airwayObstructionNoLimit", ParameterType.OBSERVED);
                airwayObstructionSevereLimit = (ParameterVariableDouble)pMaker.createServerMirrorParameter(ParameterListName, "airwayObstructionSevereLimit", ParameterType.OBSERVED);
                airwayObstructionMaximalLimit = (ParameterVariableDouble)pMaker.createServerMirrorParameter(ParameterListName, "airwayObstructionMaximalLimit", ParameterType.OBSERVED);

                // Each of these document events gets an event listener rather than a value
                // listener. Each handler only forwards to its matching On...DocFired method.
                cantVentilateDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Can't ventilate, Can't intubate", ParameterType.MIRRORED);
                cantVentilateDocEvent.AddEventListener(new PropertyChangedEventHandler(CantVentilateDoc));

                cantIntubateDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Can ventilate, Can't intubate", ParameterType.MIRRORED);
                cantIntubateDocEvent.AddEventListener(new PropertyChangedEventHandler(CantIntubateDoc));

                pneumothoraxWithResistanceDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Bilateral tension pneumothorax", ParameterType.MIRRORED);
                pneumothoraxWithResistanceDocEvent.AddEventListener(new PropertyChangedEventHandler(PneumothoraxWithResistance));

                pneumothoraxWithResistanceLeftDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Left sided tension pneumothorax", ParameterType.MIRRORED);
                pneumothoraxWithResistanceLeftDocEvent.AddEventListener(new PropertyChangedEventHandler(PneumothoraxWithResistanceLeft));

                pneumothoraxWithResistanceRightDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Right sided tension pneumothorax", ParameterType.MIRRORED);
                pneumothoraxWithResistanceRightDocEvent.AddEventListener(new PropertyChangedEventHandler(PneumothoraxWithResistanceRight));

                // Scenario Started uses a value listener, and its handler acts only when the value
                // is false.
                scenarioStartedDoc = (ParameterDocEventBool)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Scenario Started", ParameterType.MIRRORED);
                scenarioStartedDoc.AddValueListener(new PropertyChangedEventHandler(ScenarioStartedDocChanged));

                resetAllDocEvent = (ParameterDocEvent)pMaker.createServerMirrorParameter(ParameterListName, "Reset All", ParameterType.MIRRORED);
                resetAllDocEvent.AddEventListener(new PropertyChangedEventHandler(ResetAllDoc));

                tongueFallback = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Airway.TongueFallback", ParameterType.MIRRORED);
                tongueFallback.AddValueListener(new PropertyChangedEventHandler(setTongueFallbackCheckbox));
                // These run right after the listener is attached, so existing subscribers get the
                // tongue fallback state without waiting for a server change.
                updateTongeFallbackStatus(null, null);
                setTongueFallbackCheckbox(null, null);

                presetSelectionDoc = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "SAPS preset selection", ParameterType.MIRRORED);
                presetSelectionDoc.AddValueListener(new PropertyChangedEventHandler(presetSelectionChanged));

                stomachDistentionEnabledParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.StomachDistention.Enabled", ParameterType.MIRRORED);
                stomachDistentionEnabledParam.AddValueListener(new PropertyChangedEventHandler(stomachDistentionEnabledChanged));

                stomachDistentionReleaseAirActionParam = (ParameterDocEvent)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.StomachDistention.ReleaseAir", ParameterType.MIRRORED);
                stomachDistentionReleaseAirActionParam.AddEventListener(new PropertyChangedEventHandler(onReleaseAirRequested));

                stomachDistentionFillAirActionParam = (ParameterDocEvent)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.StomachDistention.Inflate", ParameterType.MIRRORED);
                stomachDistentionFillAirActionParam.AddEventListener(new PropertyChangedEventHandler(onFillAirRequested));

                breathingPattern = (ParameterDocValue<string>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Respiration.BreathingPattern", ParameterType.MIRRORED);
                breathingPattern.AddValueListener(new PropertyChangedEventHandler(breathingPatternChanged));

                chestRise = (ParameterDocValue<string>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Respiration.ChestRise", ParameterType.MIRRORED);
                chestRise.AddValueListener(new PropertyChangedEventHandler(chestRiseChanged));

                // External lung mode has no listener. VentilationVolumeChanged reads its lowest
                // bit on each call to decide whether assisted-ventilation transitions are applied.
                externalLungMode = (ParameterDocValue<int>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "External lung mode", ParameterType.MIRRORED);

                airFlowBlockedParam = (ParameterDocValue<bool>)pMaker.createServerMirrorParameter(AirwayStatusManager.ParameterListName, "Zalrevel.Response.Airway.AirFlowBlocked", ParameterType.MIRRORED);
                airFlowBlockedParam.AddValueListener(new PropertyChangedEventHandler(airFlowBlockedChanged));

                // Assigned last in the block. Until this line has run, the manikin-specific
                // branches in VentilationVolumeChanged and breathAnimationCombinedStepConverter
                // see the enum's default value.
                manikinType = ObsaVex.SessionManager.get().ManikinType;
            }
            catch (Exception ex)
            {
                // Reporting replaces rethrowing, so a failed setup still reaches timer creation
                // and the initial notifications. Those then run against whichever fields were
                // created.
                ClientWarningManager.get().reportException(ex);
            }
            // The timer is created before the initial notifications, which may start it. It is a
            // Windows Forms timer, so its Tick runs on the UI thread that created it.
            assistedVentTimer = new Timer();
            assistedVentTimer.Tick += new EventHandler(assistedVentTimer_Tick);
            // With a 1000 ms interval, a stop in assisted ventilation within the first second
            // after a start is held back until this tick.
            assistedVentTimer.Interval = 1000;
            //set initial values
            ResistanceComplianceChangedFromServer(this, null);
            // Like the call above, each of these runs the same path a server change would, so
            // already attached subscribers receive current values once setup ends. The On...
            // methods catch and report any exception, including one from reading a parameter that
            // was not created.
            AirwayIssueChangedFromServer(this, null);
            StomachDecompressionChangedFromServer(this, null);
            StomachInflationDetectedChangedFromServer(this, null);
            ObstructionResistanceChangedFromServer(this, null);

            SpontaneousBreathVolumeChanged(this, null);
            // Besides the animation step, this also evaluates assisted ventilation, which can
            // start the timer created above.
            VentilationVolumeChanged(this, null);

            RespRateChangedFromServer(this, null);
            CO2ExhalationChangedFromServer(this, null);

            // Sends a fixed false rather than reading AirFlowBlockedParam. Later changes go
            // through OnAirFlowBlockedChanged, which reads the parameter's actual value.
            if (AirFlowBlockedChanged != null)
                AirFlowBlockedChanged(this, false);

            LungRecruitmentChangedFromServer(this, null);

            // Sends the current preset number to presetChangedEvent subscribers.
            presetSelectionChanged(this, null);

            LungRecruitmentFlagChangedFromServer(this, null);
        }

        /// <summary>
        /// Forwards the current first-phase recruitment value. Because of the try, an exception
        /// from a subscriber, or from reading a field the inner setup block left null, is reported
        /// instead of propagated.
        /// </summary>
        public void LungRecruitmentChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitmentChange != null)
            {
                try
                {
                    LungRecruitmentChange(LungRecruitmentParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void LungRecruitment2ChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitment2Change != null)
            {
                try
                {
                    LungRecruitment2Change(LungRecruitmentParam2);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        public void LungRecruitmentFlagChangedFromServer(object sender, EventArgs args)
        {
            if (LungRecruitmentFlagChange != null)
            {
                try
                {
                    LungRecruitmentFlagChange(LungRecruitmentFlag);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// The FromServer handlers ignore sender and args and call the matching On... method, which
        /// reads fresh values itself. This is why SetupParameters can call them with null args.
        /// </summary>
        public void ResistanceComplianceChangedFromServer(object sender, EventArgs args)
        {
            OnResistanceComplianceChange();
        }

        public void AirwayIssueChangedFromServer(object sender, EventArgs args)
        {
            OnAirwayIssueChange();
        }

        public void StomachDecompressionChangedFromServer(object sender, EventArgs args)
        {
            OnStomachDistentionChange();
        }

        public void StomachInflationDetectedChangedFromServer(object sender, EventArgs args)
        {
            OnStomachInflationDetectedChange();
        }

        public void RightStemIntubationDetectedChangedFromServer(object sender, EventArgs args)
        {
            OnRightStemIntubationDetectedChange();
        }

        public void BagMaskVentilationRunningChangedFromServer(object sender, EventArgs args)
        {
            OnBagMaskVentilationRunningChange();
        }

        public void CO2ExhalationChangedFromServer(object sender, EventArgs args)
        {
            OnCO2ExhalationChange();
        }

        public void ObstructionResistanceChangedFromServer(object sender, EventArgs args)
        {
            OnObstructionResistanceChange();
        }

        public void airFlowBlockedChanged(object sender, EventArgs args)
        {
            OnAirFlowBlockedChanged();
        }
        /// <summary>
        /// Recomputes the animation step from all four volumes, whichever side changed.
        /// VentilationVolumeChanged runs the same computation.
        /// </summary>
        public void SpontaneousBreathVolumeChanged(object sender, EventArgs args)
        {
            OnBreathAnimationStepChange(breathAnimationCombinedStepConverter(SpontaneousBreathVolumeLeft,
                                                                     SpontaneousBreathVolumeRight,
                                                               VLungLeftParam,
                                                               VLungRightParam));
        }

        public void VentilationVolumeChanged(object sender, EventArgs args)
        {
            OnBreathAnimationStepChange(breathAnimationCombinedStepConverter(SpontaneousBreathVolumeLeft,
                                                                     SpontaneousBreathVolumeRight,
                                                               VLungLeftParam,
                                                               VLungRightParam));
            // Either lung volume above this value counts as assisted ventilation. The default is
            // 36, and the two manikin types listed in the switch use 6.
            int vThreshold = 36;
            switch(manikinType)
            {
                case ManikinNameEnum.SimMom:
                case ManikinNameEnum.SimPad:
                    vThreshold = 6;
                    break;
            }

            // Acts only on a transition: the condition is compared with the stored state, so
            // repeated samples on the same side of the threshold do nothing. With threshold 36,
            // left 40 and right 0 while the state is false start a transition, and a later left 50
            // does not.
            if (hasAssistedVentilation != (VLungLeftParam > vThreshold || VLungRightParam > vThreshold))
            {
                // When externalLungMode exists and its lowest bit is set, for example value 1 or
                // 3, transitions are ignored and hasAssistedVentilation keeps its old value. A
                // null parameter is treated like a clear bit.
                if (externalLungMode == null || (externalLungMode.paramValue & 1) != 1)
                {
                    hasAssistedVentilation = !hasAssistedVentilation;
                    // Starting assisted ventilation clears the timeout and restarts the timer from
                    // zero, so a stop must wait a full interval after the most recent start.
                    if (hasAssistedVentilation)
                    {
                        assistedVentTimerTimeout = false;
                        assistedVentTimer.Stop();
                        assistedVentTimer.Start();
                    }

                    if (BagMaskVentilationRunningChange != null)
                    {
                        // A start is always reported, but a stop is reported here only if the
                        // timer has already ticked; otherwise assistedVentTimer_Tick sends it. If
                        // volume rises at 0 ms and falls at 400 ms, the tick sends false at about
                        // 1000 ms; a fall at 1500 ms sends false at once.
                        if (hasAssistedVentilation || assistedVentTimerTimeout)
                        {
                            try
                            {
                                BagMaskVentilationRunningChange(this, hasAssistedVentilation);
                            }
                            catch (Exception e)
                            {
                                ClientWarningManager.get().reportException(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires once per start, because it stops the timer. If ventilation has ended by now, it
        /// sends the delayed false. If ventilation is still running, it sends nothing, and the
        /// timeout flag lets VentilationVolumeChanged report the eventual stop directly.
        /// </summary>
        private void assistedVentTimer_Tick(object sender, EventArgs e)
        {
            if (!hasAssistedVentilation)
            {
                if (BagMaskVentilationRunningChange != null)
                {
                    try
                    {
                        BagMaskVentilationRunningChange(this, hasAssistedVentilation);
                    }
                    catch (Exception ex)
                    {
                        ClientWarningManager.get().reportException(ex);
                    }
                }
            }

            // Set even while ventilation is still running, which lets the later stop be reported
            // without the timer.
            assistedVentTimerTimeout = true;
            assistedVentTimer.Stop();
        }

        /// <summary>
        /// Update respiration rate parameter
        /// </summary>
        public void RespRateChangedFromServer(object sender, EventArgs args)
        {
            OnRespRateChange();
        }

        public void CantVentilateDoc(object sender, EventArgs args)
        {
            OnCantVentilateDocFired();
        }

        private void CantIntubateDoc(object sender, EventArgs args)
        {
            OnCantIntubateDocFired();
        }


        private void PneumothoraxWithResistance(object sender, EventArgs args)
        {
            OnPneumothoraxWithResistanceDocFired();
        }

        private void PneumothoraxWithResistanceLeft(object sender, EventArgs args)
        {
            OnPneumothoraxWithResistanceLeftDocFired();
        }

        private void PneumothoraxWithResistanceRight(object sender, EventArgs args)
        {
            OnPneumothoraxWithResistanceRightDocFired();
        }

        private void ResetAllDoc(object sender, EventArgs args)
        {
            OnResetAllDocFired();
        }

        /// <summary>
        /// Reads tongueFallback without a null check. Setup calls it right after creating the
        /// field, and the value listener calls it on each change.
        /// </summary>
        private void setTongueFallbackCheckbox(object sender, EventArgs args)
        {
            if (tongueFallbackChangedEvent != null)
                tongueFallbackChangedEvent(this, tongueFallback.paramValue);

        }

        /// <summary>
        /// The cast does not validate the integer, so any stored value is passed on as an
        /// AirwayPresetEnum, even one with no named member.
        /// </summary>
        private void presetSelectionChanged(object sender, EventArgs args)
        {
            if (presetChangedEvent != null)
                presetChangedEvent(this, (AirwayPresetEnum)presetSelectionDoc.paramValue);
        }

        private void stomachDistentionEnabledChanged(object sender, EventArgs args)
        {
            if (stomachDistentionEnabledChangedEvent != null)
                stomachDistentionEnabledChangedEvent(this, stomachDistentionEnabledParam.paramValue);
        }

        /// <summary>
        /// The release and fill handlers pass only the sender and do not forward the server event's
        /// args.
        /// </summary>
        private void onReleaseAirRequested(object sender, EventArgs args)
        {
            if (stomachDistentionReleaseAirEvent != null)
                stomachDistentionReleaseAirEvent(this);
        }

        private void onFillAirRequested(object sender, EventArgs args)
        {
            if (stomachDistentionFillAirEvent != null)
                stomachDistentionFillAirEvent(this);
        }

        #endregion

        #region debug

        /// <summary>
        /// Same effect as setTongueFallbackCheckbox: it raises tongueFallbackChangedEvent with the
        /// current value.
        /// </summary>
        private void updateTongeFallbackStatus(object sender, EventArgs args)
        {
            if (tongueFallbackChangedEvent != null)
                tongueFallbackChangedEvent(this, tongueFallback.paramValue);
        }

        /// <summary>
        /// Passes the listener's args through unchanged, unlike the doc-event methods, which pass
        /// null.
        /// </summary>
        private void breathingPatternChanged(object sender, EventArgs args)
        {
            if (BreathingPatternChange != null)
                BreathingPatternChange(this, args);
        }

        private void chestRiseChanged(object sender, EventArgs args)
        {
            if (ChestRiseChange != null)
                ChestRiseChange(this, args);
        }

        #endregion


        #region singleton variables
        /// <summary>
        /// Every airway issue value is re-read on each change of any one of them, so subscribers
        /// get a complete snapshot rather than only the changed value. A throwing subscriber stops
        /// later subscribers of the multicast delegate; the exception is reported, not rethrown.
        /// </summary>
        protected void OnAirwayIssueChange()
        {
            if (AirwayIssueChange != null)
            {
                try
                {
                    int laryngospasmDocParam = LaryngospasmParam;
                    AirwayIssueChange(this, new AirwayIssueEventArgs(this.PneumothoraxLeftParam,
                                                                     this.PneumothoraxRightParam,
                                                                     laryngospasmDocParam,
                                                                     this.PharyngObstructParam,
                                                                     this.TongueEdemaParam,
                                                                     this.CervicalMotionParam,
                                                                     this.TrismusParam,
                                                                     this.FBAOParam,
                                                                     this.AirFlowBlockedParam,
                                                                     this.StomaParam));
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }


        /// <summary>
        /// Reads compliance and both resistances together, so the args carry all three current
        /// values even when only one changed.
        /// </summary>
        protected void OnResistanceComplianceChange()
        {
            if (ResistanceComplianceChange != null)
            {
                try
                {
                    ResistanceComplianceEventArgs args = new ResistanceComplianceEventArgs(complianceParam.paramValue, this.ResistanceLeftParam, this.ResistanceRightParam);
                    ResistanceComplianceChange(this, args);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of upper obstruction and resistance
        /// </summary>
        protected void OnObstructionResistanceChange()
        {
            // Raised for a change of either upper obstruction or airway resistance, with both
            // current values in one args object.
            if (ObstructionResistanceChange != null)
            {
                try
                {
                    ObstructionResistanceEventArgs args = new ObstructionResistanceEventArgs(upperObstructionParam.paramValue, resistanceParam.paramValue);
                    ObstructionResistanceChange(this, args);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes to AirFlowBlocked
        /// </summary>
        protected void OnAirFlowBlockedChanged()
        {
            // AirFlowBlockedParam is also part of the AirwayIssueEventArgs snapshot. Its own
            // changes raise only this event, though, not AirwayIssueChange.
            if (AirFlowBlockedChanged != null)
            {
                try
                {
                    AirFlowBlockedChanged(this, AirFlowBlockedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Receives the combined step computed by both volume handlers in
        /// breathAnimationCombinedStepConverter.
        /// </summary>
        protected void OnBreathAnimationStepChange(int currentStep)
        {
            if (BreathAnimationStepChange != null)
            {
                try
                {
                    BreathAnimationStepChange(this, currentStep);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }
        protected void OnVentilationAnimationStepChange(int currentStep)
        {
            if (VentilationAnimationStepChange != null)
            {
                try
                {
                    VentilationAnimationStepChange(this, currentStep);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of stomach distention.
        /// </summary>
        protected void OnStomachDistentionChange()
        {
            // The event named for distention carries the stomach decompression parameter's value.
            if (StomachDistentionChange != null)
            {
                try
                {
                    StomachDistentionChange(this, StomachDecompressionParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of stomach inflation detected parameter.
        /// </summary>
        protected void OnStomachInflationDetectedChange()
        {
            if (StomachInflationDetectedChange != null)
            {
                try
                {
                    StomachInflationDetectedChange(this, StomachInflationDetectedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of right stem intubation detected parameter.
        /// </summary>
        protected void OnRightStemIntubationDetectedChange()
        {
            if (RightStemIntubationDetectedChange != null)
            {
                try
                {
                    RightStemIntubationDetectedChange(this, RightStemIntubationDetectedParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of bag mask ventilation running parameter.
        /// </summary>
        protected void OnBagMaskVentilationRunningChange()
        {
            // Reports BagMaskVentilationRunningParam. VentilationVolumeChanged and the timer tick
            // also raise the same event directly, with the locally computed assisted-ventilation
            // state.
            if (BagMaskVentilationRunningChange != null)
            {
                try
                {
                    BagMaskVentilationRunningChange(this, BagMaskVentilationRunningParam);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Handles changes of co2 exhalation parameter.
        /// </summary>
        protected void OnCO2ExhalationChange()
        {
            if (CO2ExhalationChange != null)
            {
                try
                {
                    CO2ExhalationChange(this, co2ExhalationParam.paramValue);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// Tracks when the rate last entered each range, then forwards the rate. The whole body is
        /// inside the try, so a failure while reading the parameter is reported as well.
        /// </summary>
        protected void OnRespRateChange()
        {
            try
            {
                // Rates above 40 count as high, and exactly 40 counts as low.
                if(RespRateParam > 40)
                {
                    // A timestamp moves only on the first sample of a new run, when its own time
                    // is not later than the other one. For rates 45, 50, 20, 30 at t1 to t4: high
                    // becomes t1, stays at t1 for 50, low becomes t3, then stays t3 for 30.
                    if (LastHighRespRateTime <= LastLowRespRateTime)
                        LastHighRespRateTime = DateTime.Now;
                }
                else
                {
                    if (LastLowRespRateTime <= LastHighRespRateTime)
                        LastLowRespRateTime = DateTime.Now;
                }


                // Raised with the current respRate on every change, whether or not the rate
                // crossed 40.
                if (RespRateChange != null)
                    RespRateChange(this, RespRateParam);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// The doc-event forwarders pass null as the EventArgs, so subscribers must not dereference
        /// it.
        /// </summary>
        protected void OnCantVentilateDocFired()
        {
            if (CantVentilateDocFired != null) {
                try {
					CantVentilateDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        protected void OnCantIntubateDocFired()
        {
            if (CantIntubateDocFired != null) {
                try {
                    CantIntubateDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }


        protected void OnPneumothoraxWithResistanceDocFired()
        {
            if (PneumothoraxWithResistanceDocFired != null) {
                try {
					PneumothoraxWithResistanceDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        protected void OnPneumothoraxWithResistanceLeftDocFired()
        {
            if (PneumothoraxWithResistanceLeftDocFired != null) {
                try {
					PneumothoraxWithResistanceLeftDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        protected void OnPneumothoraxWithResistanceRightDocFired()
        {
            if (PneumothoraxWithResistanceRightDocFired != null) {
                try {
					PneumothoraxWithResistanceRightDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        protected void OnResetAllDocFired()
        {
            if (ResetAllDocFired != null) {
                try {
					ResetAllDocFired( this, null );
                } catch( Exception e ) {
                    ClientWarningManager.get().reportException(e);
                }
            }
        }

        /// <summary>
        /// A true value is ignored. Only a change to false tells subscribers to prepare for a new
        /// session.
        /// </summary>
        protected void ScenarioStartedDocChanged(object sender, EventArgs args)
        {
            if (PrepareForNewSessionChangedEvent != null
                && !scenarioStartedDoc.paramValue) 
            {
                try 
                {
                    PrepareForNewSessionChangedEvent();
                } 
                catch (Exception e) 
                {
                    ClientWarningManager.get().reportException(e);
                }
            }
        } 
        #endregion

        /// <summary>
        /// This method converts a value in the compliance range to a start from the left stating index
        /// </summary>
        /// <param name="comp">The desired compliance</param>
        /// <returns>the index of the compliance in the complianceRange, starting from the left</returns>
        public int complianceValueToIndexConverter(int comp)
        {
            // Returns a 1-based index counted from the end: the first entry not smaller than comp
            // gives Count minus its position. With [20, 40, 60], comp 10 gives 3, 40 gives 2, and
            // 55 gives 1.
            for (int i = 0; i < complianceRange.Count; i++)
            {
                if (comp <= complianceRange[i]) return complianceRange.Count - i;
            }
            // Values above every entry, and any value when the list is empty, map to index 1.
            return 1;
        }


        /// <summary>
        /// This method converts a desired index in comlianceRange from the left to a value in that range 
        /// </summary>
        /// <param name="comp"></param>
        /// <returns>the value in the compliance range with the stated index</returns>
        public int complianceIndexToValueConverter(int comp)
        {
            // Indices outside 1 to Count give 0, which covers every index while the list is empty.
            if (comp < 1 || comp > complianceRange.Count) return 0;
            if (complianceRange.Count == 1) return complianceRange[0];
            // Counts from the end, like complianceValueToIndexConverter. With [20, 40, 60], index
            // 1 gives 60, 2 gives 40 and 3 gives 20, so 40 round-trips through index 2.
            return complianceRange[complianceRange.Count - comp];
        }
        /// <summary>
        /// This method converts a value in the resistance range to a start from the left stating index
        /// </summary>
        /// <param name="res">The desired resistance</param>
        /// <returns>the index of the closest value in the resistanceRange, starting from the left</returns>
        public int resistanceValueToIndexConverter(int res)
        {

            // Because the starting distance is 1000, entries 1000 or more away from res are never
            // chosen. If no entry is closer, index stays 0 and the method returns 1.
            int closest = 1000;
            int index = 0;
            for (int i = 0; i < resistanceRange.Count; i++)
            {
                int newClosest = Math.Abs(res - resistanceRange[i]);
                // The strict comparison keeps the earlier entry on a tie. With [10, 20, 30], 24
                // gives distances 14, 4 and 6 and returns 2; 25 ties 20 and 30 at 5 and also
                // returns 2.
                if (newClosest < closest)
                {
                    closest = newClosest;
                    index = i;
                }
            }

            // The result is a 1-based index counted from the start, unlike the compliance index,
            // which counts from the end.
            return index + 1;
        }

        /// <summary>
        /// This method converts a desired index in resistanceRange from the left to a value in that range 
        /// </summary>
        /// <param name="res"></param>
        /// <returns>the value in the resistance range with the stated index</returns>
        public int resistanceIndexToValueConverter(int res)
        {
            // Index n maps to entry n minus 1, and out-of-range indices or an empty list give 0.
            // With [10, 20, 30], index 2 gives 20.
            if (res < 1 || res > resistanceRange.Count) return 0;
            if (res == 1) return resistanceRange[0];
            return resistanceRange[res - 1];
        }

        /// <summary>
        /// This method indicates what level of obstruction is being simulated
        /// </summary>
        /// <param name="obs"></param>
        /// <returns>1=below the no-obstruction limit, 2=below the severe limit, 3=below the maximal limit, 4=maximal obstruction</returns>
        public int obstructionConverter(double obs)
        {
            // The ranges are checked in order, each limit is exclusive, and the three server
            // limits are read on every call. With limits 10, 50 and 90: 5 gives 1, 10 gives 2,
            // 89.9 gives 3 and 90 gives 4.
            if (obs < AirwayObstructionNoLimit) return 1;
            if (obs < AirwayObstructionSevereLimit) return 2;
            if (obs < AirwayObstructionMaximalLimit) return 3;
            return 4;
        }

        /// <summary>
        /// converts value of a breath to a number the breathanimation can use
        /// gives 0-15 while inhaling and 35-50 while exhaling, 0 for any other direction.
        /// This is used to create the digital devices breath animation.
        /// </summary>
        /// <param name="left">The value of the left lungs</param>
        /// <param name="right">The value of the right lungs</param>
        /// <param name="ventilate">Whether the ventilation values and direction are used instead of the spontaneous ones</param>
        /// <returns> an integer used by the breathanimation</returns>
        public int breathAnimationStepConverter(int left, int right, bool ventilate)
        {
            // Stays 0 when direction is neither inhaling nor exhaling, because only those two
            // switch cases change it.
            int retInt = 0;
            // The ventilate flag picks both the volume scale and the direction source, so
            // ventilation volumes are always paired with the bag-mask direction.
            int maxVolume = ventilate ? 363 : 288;
            string direction = ventilate ? this.BagMaskVentilationDirection : this.BreathingDirectionParam;
            int breathSteps = 15;
            int exhaleMinimum = 35;
            double volumePerStep = (double)maxVolume / breathSteps;
            // 363/15 gives 24.2 and 288/15 gives 19.2. Example: ventilate with max(left,right)=100
            // gives step 100/24.2 = 4 (truncated), then 5 after the +1 below.
            int step = (int)(Math.Max(left, right) / volumePerStep);
            // A zero step stays 0, and any positive step is raised by one and capped at 15.
            // Without ventilation, a maximum volume of 300 gives 300/19.2 = 15, then 16, capped to
            // 15: inhaling returns 15 and exhaling returns 35.
            if (step > 0)
            {
                step = step + 1;
                if (step > breathSteps) step = breathSteps;
            }
            switch (direction)
            {
                case "inhaling":
                    retInt = step;
                    break;
                case "exhaling":
                    // Exhaling counts down from 50: step 0 gives 50 and step 15 gives 35, so a
                    // fuller lung gives a lower exhale value.
                    retInt = exhaleMinimum + breathSteps - step;
                    break;
            }
            return retInt;
        }
        /// <summary>
        /// Each side is scaled into a step that starts at 5, and the larger step wins together with
        /// its own direction. The result is 0 or 7 to 15 while inhaling, 35 to 43 or 50 while
        /// exhaling, and 0 for any other direction.
        /// </summary>
        public int breathAnimationCombinedStepConverter(int leftSpon, int rightSpon, int leftVent, int rightVent)
        {
            int retInt = 0;
            int maxVolumeSpon = 288;
            int maxVolumeVent = 363;

            // The two manikin types in the switch shrink the ventilation scale from 363 to 15, so
            // small ventilation volumes reach high steps; the spontaneous scale is unchanged.
            switch (manikinType)
            {
                case ManikinNameEnum.SimMom:
                case ManikinNameEnum.SimPad:
                    maxVolumeVent = 15;
                    break;
            }

            int breathSteps = 15;
            int offset = 5;

            int exhaleMinimum = 35;
            // 288/10 gives 28.8, 363/10 gives 36.3, and 15/10 gives 1.5 on SimMom/SimPad.
            double volumePerStepSpon = (double)maxVolumeSpon / (breathSteps - offset);
            double volumePerStepVent = (double)maxVolumeVent / (breathSteps - offset);

            // Each step starts at offset 5, so zero volume yields exactly 5. Example: spontaneous
            // max 100 gives 100/28.8 = 3, plus 5, which is 8.
            int stepSpon = (int)(Math.Max(leftSpon, rightSpon) / volumePerStepSpon) + offset;
            int stepVent = (int)(Math.Max(leftVent, rightVent) / volumePerStepVent) + offset;

            int step = stepVent;
            string direction = this.BagMaskVentilationDirection;

            // Strictly greater, so on a tie the ventilation step and bag-mask direction are used.
            // For example, spontaneous 200 gives 200/28.8 = 6, plus 5 makes 11, while ventilation
            // 0 gives 5. The spontaneous side wins, becomes 12 below, and exhaling returns 35 + 15
            // - 12 = 38.
            if(stepSpon > stepVent)
            {
                step = stepSpon;
                direction = this.BreathingDirectionParam;
            }

            // Step 5 means even the winning side had less than one step of volume, so both sides
            // are idle. It becomes 0 and stays 0 through the increment below.
            if(step == offset)
            {
                step = 0;
            }

            // After the offset the lowest moving step is 6, bumped to 7. Example: ventilated 100
            // on a standard manikin gives 100/36.3 = 2, plus 5 is 7, plus 1 is 8. Anything reaching
            // 15 is clamped.
            if (step > 0)
            {
                step = step + 1;
                if (step > breathSteps) step = breathSteps;
            }
            switch (direction)
            {
                case "inhaling":
                    retInt = step;
                    break;
                case "exhaling":
                    retInt = exhaleMinimum + breathSteps - step;
                    break;
            }
            return retInt;
        }

        /// <summary>
        /// The numbers must match the integers stored in the preset selection parameter, because
        /// presetSelectionChanged casts that value directly.
        /// </summary>
        public enum AirwayPresetEnum
        {
            Custom = 0,
            Normal = 1,
            CannotIntubate = 2,
            CannotIntubateOrVentilate = 3,
            PneumothoraxWithResistance = 4,
            PneumothoraxWithResistanceLeft = 5,
            PneumothoraxWithResistanceRight = 6,
        };

        /// <summary>
        /// Filled from the session at the end of the SetupParameters try block. Until then it holds
        /// the enum's default value.
        /// </summary>
        private ManikinNameEnum manikinType;

        /// <summary>
        /// Static and independent of instance state. Each preset lists the manikin features it
        /// needs, joined with &amp;&amp; so the check stops at the first missing one. Custom,
        /// Normal and any unlisted value count as supported.
        /// </summary>
        public static bool IsAirwayPresetSupported(AirwayPresetEnum preset, ManikinNameEnum manikin)
        {
            switch (preset)
            {
                case AirwayPresetEnum.CannotIntubate:
                    return
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.BreathOk, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Laryngospasm_Percent, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Oesophagus, manikin);
                case AirwayPresetEnum.CannotIntubateOrVentilate:
                    return
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.BreathOk, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Laryngospasm_Percent, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Oesophagus, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlocked, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlockedByLarynx, manikin);
                case AirwayPresetEnum.PneumothoraxWithResistance:
                    return
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxLeft, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxRight, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlocked, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlockedByLarynx, manikin);
                // The left variant checks AirFlowBlocked and the right variant checks
                // AirFlowBlockedByLarynx, while the bilateral preset requires both.
                case AirwayPresetEnum.PneumothoraxWithResistanceLeft:
                    return
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxLeft, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlocked, manikin);
                case AirwayPresetEnum.PneumothoraxWithResistanceRight:
                    return
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.PneumothoraxRight, manikin) &&
                            ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AirFlowBlockedByLarynx, manikin);
                default: return true;
            }
        }

        /// <summary>
        /// simulate cantVentilate
        /// </summary>
        public void triggerCantVentilate()
        {
            // The trigger methods fire their server document event with fresh EventArgs, and do
            // nothing if setup has not created the parameter.
            if(cantVentilateDocEvent != null)
                cantVentilateDocEvent.TriggerEvent(this, new EventArgs());
        }

        /// <summary>
        /// simulate cantIntubate
        /// </summary>
        public void triggerCantIntubate()
        {
            if (cantIntubateDocEvent != null)
                cantIntubateDocEvent.TriggerEvent(this, new EventArgs());
        }

        /// <summary>
        /// simulate pneumothoraxWithResistance
        /// </summary>
        public void triggerPneumothoraxWithResistance()
        {
            if (pneumothoraxWithResistanceDocEvent != null)
                pneumothoraxWithResistanceDocEvent.TriggerEvent(this, new EventArgs());
        }

        /// <summary>
        /// simulate pneumothoraxWithResistanceLeft
        /// </summary>
        public void triggerPneumothoraxWithResistanceLeft()
        {
            if (pneumothoraxWithResistanceLeftDocEvent != null)
                pneumothoraxWithResistanceLeftDocEvent.TriggerEvent(this, new EventArgs());
        }

        /// <summary>
        /// simulate pneumothoraxWithResistanceRight
        /// </summary>
        public void triggerPneumothoraxWithResistanceRight()
        {
            if (pneumothoraxWithResistanceRightDocEvent != null)
                pneumothoraxWithResistanceRightDocEvent.TriggerEvent(this, new EventArgs());
        }

        /// <summary>
        /// simulate resetAll
        /// </summary>
        public void triggerResetAll()
        {
            if (resetAllDocEvent != null)
                resetAllDocEvent.TriggerEvent(this, new EventArgs());
        }


        /// <summary>
        /// Writes the tongue fallback parameter directly, without a null check, so SetupParameters
        /// must already have created tongueFallback.
        /// </summary>
        public void setAirwayClosed(bool enable)
        {
            tongueFallback.paramValue = enable;
        }

    }
}
