/*
 * Draws an airway and lung diagram for a simulated manikin and animates one breath at a time.
 * Simulator updates arrive through the Change and Update methods, which set write-only properties
 * that switch shape opacities, outline fills and text. BreathAnimationStepChange sets CurrentStep,
 * and showStep then picks an animation variant at the start of each breath, blends the airway
 * colour and hands the step to one show*Steps method that clears the layers and draws that step.
 * When IsInteractive is set, setupMouseActivity wires hover and click handlers. A click reads the
 * complication state back from shape opacities, toggles only the clicked item and raises
 * AirwayIssueChange. The manikin field should be set through UpdateGUIFromCapabilities first,
 * because every capability lookup and every value snap reads it.
 */
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Lleap.Ui.Base.Bases.UserControls;

using SapsCommonResources;

using SimulatorApi;

using SimulatorService;
using SimulatorService.Events;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace FensaRel
{
    public partial class AirwayManikin : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Raised from NoseBox_MouseMove with the full path of a sound file; the path is built only
        /// when a subscriber is attached.
        /// </summary>
        public event Action<string> SoundEvent;

        /// <summary>
        /// Animation variants, picked once per breath cycle in showStep so that a state change
        /// mid-breath does not switch drawings halfway through.
        /// </summary>
        private enum AnimationType { NORMAL, STOMACH, INTUBATION, PNEUMOTHORAX_LEFT, PNEUMOTHORAX_RIGHT, PNEUMOTHORAX_BOTH, OVERVENT, RESISTANCE };
        /// <summary>
        /// Written only when showStep detects a new breath cycle, and read on every step by the
        /// switch that chooses the drawing method.
        /// </summary>
        private AnimationType currentAnimationType;
        /// <summary>
        /// Target of the first colour blend, reached exactly at step 15, and the base that the
        /// overventilation blend starts from at steps 16 to 20.
        /// </summary>
        private readonly Color FILL_COLOR_PERFECT = Color.FromArgb(255, 230, 230, 230);
        /// <summary>
        /// Only used through overColorFill; the blend reaches this colour at step 18 and goes past
        /// it at steps 19 and 20.
        /// </summary>
        private readonly Color FILL_COLOR_OVERVENT = Color.FromArgb(255, 255, 44, 44);
        /// <summary>
        /// startColorFill and the two deltas are fixed in the constructor. currentColorFill
        /// persists between calls, which is how steps 21 to 49 keep the last blended colour.
        /// </summary>
        private Color startColorFill, currentColorFill, deltaColorFill, overColorFill;
        /// <summary>
        /// Holds the indicator layer's opacity from XAML so AirwayManikin_Mouse can restore it
        /// after setupMouseActivity has set the layer to 0.
        /// </summary>
        private double complicationOpacity;

        /// <summary>
        /// These four flags back the HasStomachDistention, HasRightStemIntubation,
        /// HasOverVentilation and HasResistance properties that showStep reads when it chooses an
        /// animation type.
        /// </summary>
        private bool hasStomach = false;
        private bool rightStemIntubation = false;
        private bool hasOvervent = false;
        private bool hasResistance = false;
        /// <summary>
        /// The raw percentage is stored by ResistanceComplianceChange at any time; the matching use
        /// value is the 0, 33, 67 or 100 bucket frozen at the start of a breath, so the drawing
        /// does not jump mid-breath.
        /// </summary>
        private int resistanceLeftPercent, useResistanceLeftPercent;
        private int resistanceRightPercent, useResistanceRightPercent;
        /// <summary>
        /// Initialised to the construction time, so any setOutline call in the first second after
        /// construction returns without drawing.
        /// </summary>
        private DateTime lastStepTime = DateTime.Now;
        /// <summary>
        /// lastStep is the step drawn by the previous showStep call and is compared with the new
        /// step to detect the start of a breath.
        /// </summary>
        private int lastStep, currentStep;
        /// <summary>
        /// While false, the next showStep treats its step as a cycle start whatever the step
        /// numbers are.
        /// </summary>
        private bool hasInited = false;

        /// <summary>
        /// Tracks whether the hover and click handlers are currently attached, so
        /// setupMouseActivity can detach them before attaching again.
        /// </summary>
        private bool activateMouse;
        /// <summary>
        /// Left at the enum's default value until UpdateGUIFromCapabilities runs; all feature
        /// checks, choice lists and enum maps below are looked up for this manikin.
        /// </summary>
        private ManikinNameEnum manikin;

        /// <summary>
        /// Opacity used for the hover highlight on a clickable area and for the FBAO label while
        /// hovered.
        /// </summary>
        private double hoverOpacity = 0.7;
        /// <summary>
        /// Stroke thickness applied by SetThickness while any of a complication's shapes is under
        /// the mouse; baseThickness is used otherwise.
        /// </summary>
        private double hoverThickness = 4;
        private double baseThickness = 2;

        /// <summary>
        /// Sets up colours and the indicator opacity only; no mouse handlers are attached and the
        /// manikin stays at its default until IsInteractive or UpdateGUIFromCapabilities is called.
        /// </summary>
        public AirwayManikin()
        {
            // Must come first, because the named shapes, their brushes and the LungTransform
            // resource read below exist only after the XAML has been loaded.
            InitializeComponent();

            // The starting fill is taken from the XAML brush on Breath1, so changing that colour
            // in XAML also changes the exhaled colour and the colour-blend deltas below.
            currentColorFill = startColorFill = ((SolidColorBrush)Breath1.Fill).Color;
            // Channel-wise difference used to fade the airway from the start colour to
            // FILL_COLOR_PERFECT; components can be negative, which Color arithmetic allows.
            deltaColorFill = FILL_COLOR_PERFECT - startColorFill;
            // Difference added on top of FILL_COLOR_PERFECT to push the fill towards red during
            // overventilation steps.
            overColorFill = FILL_COLOR_OVERVENT - FILL_COLOR_PERFECT;
            // Remember the XAML opacity of the indicator layer, because setupMouseActivity sets it
            // to 0 and the hover handler restores this value.
            complicationOpacity = ComplicationIndicators.Opacity;
            // Forces the next showStep to treat its step as the start of a new cycle and choose an
            // animation type.
            hasInited = false;
        }

        /// <summary>
        /// Applies the capabilities of the given manikin and resets the animation so the next step
        /// picks a fresh animation type.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum aManikin)
        {
            // Stored before the calls below, because setupMouseActivity, the tongue feature check
            // and showStep all read the field rather than the argument.
            manikin = aManikin;
            // Re-runs the mouse setup with the current interactive flag so feature-based
            // visibility matches the new manikin.
            setupMouseActivity(activateMouse, manikin);

            // Cleared before showStep so the animation type and resistance buckets are recomputed
            // for the new manikin at once.
            hasInited = false;

            // This runs after setupMouseActivity, so the tongue click area and shapes end up
            // following the feature check even when the control is not interactive, replacing what
            // the non-interactive branch set for them.
            TongueMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, manikin) ? Visibility.Visible : Visibility.Hidden;
            // TongueHalf is not touched by setupMouseActivity, so this is the place where its
            // visibility follows the manikin's tongue feature.
            TongueHalf.Visibility = TongueMouse.Visibility;
            Tongue.Visibility = TongueMouse.Visibility;

            // Because hasInited was cleared above, this redraw of the current step also chooses a
            // new animation type and new resistance buckets.
            showStep();
        }

        /// <summary>
        /// Only stoma, pharynx and larynx visibility follow the feature list here; the other
        /// complications are handled in setupMouseActivity.
        /// </summary>
        public void UpdateGUIDueToFeatureChange(ManikinNameEnum manikin)
        {
            // This does not check the interactive flag, so on a manikin with the stoma feature the
            // clickable stoma area becomes visible even when no click handler is attached.
            StomaMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_STOMA, manikin) ? Visibility.Visible : Visibility.Hidden;
            // The full shape, the indicator, the open and the half shape all copy the click area's
            // visibility, so the whole stoma group appears or disappears together.
            Stoma.Visibility = StomaMouse.Visibility;
            StomaIndicator.Visibility = StomaMouse.Visibility;
            StomaOpen.Visibility = StomaMouse.Visibility;
            StomaHalf.Visibility = StomaMouse.Visibility;

            // Pharynx and larynx follow the same pattern as the stoma: the click area is tested
            // against the feature list and the shape and indicator copy its visibility.
            PharynxMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_PHARYNGEAL_RELAXED, manikin) ? Visibility.Visible : Visibility.Hidden;
            Pharynx.Visibility = PharynxMouse.Visibility;
            PharynxIndicator.Visibility = PharynxMouse.Visibility;

            // The larynx half shape is not included here, so its visibility is left as set
            // elsewhere.
            LarynxMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, manikin) ? Visibility.Visible : Visibility.Hidden;
            Larynx.Visibility = LarynxMouse.Visibility;
            LarynxIndicator.Visibility = LarynxMouse.Visibility;
        }

        #region releated to UpdateGUIFromSimulatorParameters
        /// <summary>
        /// The property setter redraws the outline and the current step; the intubation animation
        /// itself only starts with the next breath.
        /// </summary>
        public void RightStemIntubationDetectedChange(bool intub)
        {
            // Example: true with no stomach distention makes the next cycle choose INTUBATION,
            // which inflates the right lung only.
            HasRightStemIntubation = intub;
        }

        /// <summary>
        /// Only toggles the assisted ventilation text; the breath animation is not affected.
        /// </summary>
        public void BagMaskVentilationChange(bool venting)
        {
            // Assigning the property shows or hides AssistedVentilationsText at once.
            AssistedVentilations = venting;
        }

        /// <summary>
        /// Stomach distention has the highest priority in the next cycle's animation choice, ahead
        /// of intubation and pneumothorax.
        /// </summary>
        public void StomachInflationDetectedChange(bool infl)
        {
            // The setter also redraws the outline and the current step with the animation type
            // chosen at the last cycle start.
            HasStomachDistention = infl;
        }



        /// <summary>
        /// Breathing mode passes the flag straight through, so the red outline fill follows the
        /// simulator value.
        /// </summary>
        private void AirFlowBlockedChangeAirwayBreathing(bool blocked)
        {
            // The setter turns the fill of every outline shape on or off at once, whichever
            // outline is visible.
            AirFlowBlocked = blocked;
        }

        /// <summary>
        /// In status mode the blocked flag is ignored and the outline red fill is always switched
        /// off.
        /// </summary>
        private void AirFlowBlockedChangeAirwayStatus(bool blocked)
        {
            // Example: a blocked value of true still turns every outline fill off while the
            // control is in status mode.
            AirFlowBlocked = false;
        }

        /// <summary>
        /// Routes to the handler for the display mode; any mode other than the two listed throws.
        /// </summary>
        public void AirFlowBlockedChange(bool blocked, AirwayManikinMode airwayManikinType)
        {
            // The caller must pass the mode the control was set up for; the mode is not stored in
            // this class.
            switch (airwayManikinType)
            {
                // Breathing mode applies the value; status mode always clears the fill.
                case AirwayManikinMode.AirwayBreathing: AirFlowBlockedChangeAirwayBreathing(blocked); break;
                case AirwayManikinMode.AirwayStatus: AirFlowBlockedChangeAirwayStatus(blocked); break;
                // Adding a new display mode needs a new case here, otherwise the call throws.
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Stoma values are inverted: 0 to 25 draws the full stoma shape, 26 to 74 the half shape,
        /// 75 and above neither.
        /// </summary>
        public void StomaChange(int val)
        {
            // The two flags never both come out true, so at most one stoma shape is opaque;
            // example: 25 gives the full shape, 26 the half shape, and 80 clears both.
            StomaVisible = val <= 25;
            StomaHalfVisible = val > 25 && val < 75;
        }

        /// <summary>
        /// Breathing mode thresholds: above 75 draws the full shape, 26 to 75 the half shape, 25 or
        /// less none. Status mode uses 0 and 50 instead.
        /// </summary>
        public void AirwayIssueChangeAirwayBreathing(AirwayIssueArgs args)
        {
            // Strings are compared exactly against the text PneumothoraxEnumToString produces, so
            // any other spelling counts as not tension.
            PneumoLeftVisible = args.pneumoLeft == PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax);
            PneumoRightVisible = args.pneumoRight == PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax);
            // Any pneumothorax value other than Normal compresses the lung in the breath
            // animation, while only the tension value draws the red overlay.
            LeftLungCompressed = args.pneumoLeft != PneumothoraxEnumToString(PneumothoraxEnum.Normal);
            RightLungCompressed = args.pneumoRight != PneumothoraxEnumToString(PneumothoraxEnum.Normal);

            // Example: 75 shows only the half shape, 76 only the full shape, and 25 neither; both
            // setters refresh the tooltips each time.
            LarynxVisible = args.laryngospasm > 75;
            LarynxHalfVisible = args.laryngospasm > 25 && args.laryngospasm <= 75;

            // Pharyngeal relaxation is a plain on/off flag and has no half state.
            PharynxVisible = args.pharyngeal;

            // Tongue oedema uses the same bands as laryngospasm: above 75 full, 26 to 75 half, 25
            // or less none.
            TongueVisible = args.tongueEdema > 75;
            TongueHalfVisible = args.tongueEdema > 25 && args.tongueEdema <= 75;

            // The same inverted stoma bands as StomaChange, so both entry points draw the same
            // shape for the same value.
            StomaVisible = args.stoma <= 25;
            StomaHalfVisible = args.stoma > 25 && args.stoma < 75;

            // Cervical injury, trismus and foreign body are on/off flags; each setter also
            // refreshes the tooltips.
            CervicalVisible = args.cervical;
            TrismusVisible = args.trismus;
            FBAOVisible = args.fbao;
            // Setting this also updates every outline fill, so it runs last after the overlay
            // shapes.
            AirFlowBlocked = args.airflowBlocked;            
        }

        /// <summary>
        /// Status-mode path for the pneumothorax overlays and lung compression; breathing mode sets
        /// the same four values itself.
        /// </summary>
        public void UpdatePneumothorax(AirwayIssueArgs args)
        {
            // Setting either overlay property calls setOutline, which draws nothing while breath
            // steps arrived within the last second, so the outline then changes at the next step
            // instead.
            PneumoLeftVisible = args.pneumoLeft == PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax);
            PneumoRightVisible = args.pneumoRight == PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax);
            // These two flags take effect only when showStep starts a new breath, so a change here
            // shows on the next cycle.
            LeftLungCompressed = args.pneumoLeft != PneumothoraxEnumToString(PneumothoraxEnum.Normal);
            RightLungCompressed = args.pneumoRight != PneumothoraxEnumToString(PneumothoraxEnum.Normal);
        }

        /// <summary>
        /// Status mode thresholds: above 50 is full, any value from 1 to 50 is half. Example:
        /// laryngospasm 30 gives the half shape here but none in breathing mode.
        /// </summary>
        private void AirwayIssueChangeAirwayStatus(AirwayIssueArgs args)
        {
            // Example: 50 shows the half shape and 51 the full shape; 0 shows neither.
            LarynxVisible = args.laryngospasm > 50;
            LarynxHalfVisible = args.laryngospasm > 0 && args.laryngospasm <= 50;

            // Stoma is inverted here too: below 50 full shape, 50 to 99 half, 100 neither.
            StomaVisible = args.stoma < 50;
            // Example: 49 shows the full stoma shape, 50 the half shape, and 100 or more neither.
            StomaHalfVisible = args.stoma >= 50 && args.stoma < 100;

            // Called here, in the middle of the setters, because it shares the same four
            // assignments with the breathing handler.
            UpdatePneumothorax(args);

            // Pharynx, trismus and foreign body keep plain flags in status mode too.
            PharynxVisible = args.pharyngeal;

            TrismusVisible = args.trismus;
            FBAOVisible = args.fbao;

            // Tongue uses the same 0 and 50 bands as the larynx in status mode.
            TongueVisible = args.tongueEdema > 50;
            TongueHalfVisible = args.tongueEdema > 0 && args.tongueEdema <= 50;

            // Unlike the breathing handler, status mode does not touch AirFlowBlocked here.
            CervicalVisible = args.cervical;
        }

        /// <summary>
        /// Entry point for full airway state updates; it routes to the breathing or status
        /// thresholds.
        /// </summary>
        public void AirwayIssueParamChange(AirwayIssueArgs args, AirwayManikinMode airwayManikinType)
        {
            // The same value can draw differently per mode; example: laryngospasm 40 is the half
            // shape in both modes, but 60 is full in status mode and half in breathing mode.
            switch (airwayManikinType)
            {
                // Breathing mode also applies the airflow blocked flag at the end.
                case AirwayManikinMode.AirwayBreathing:AirwayIssueChangeAirwayBreathing(args); break;
                case AirwayManikinMode.AirwayStatus:AirwayIssueChangeAirwayStatus(args); break;
                // Any mode other than the two listed throws, as in AirFlowBlockedChange.
                default: throw new NotImplementedException();
            }
        }



        /// <summary>
        /// The compliance value is accepted but not stored; only the two resistance percentages
        /// affect the drawing.
        /// </summary>
        public void ResistanceComplianceChange(int complianceParamValue, int resistanceLeftParamValue, int resistanceRightParamValue)
        {
            // The new percentages are only bucketed and used when the next breath cycle starts in
            // showStep.
            ResistanceLeftPercent = resistanceLeftParamValue;
            ResistanceRightPercent = resistanceRightParamValue;
        }

        /// <summary>
        /// Every step update redraws the whole diagram through the CurrentStep setter.
        /// </summary>
        public void BreathAnimationStepChange(int currentStep)
        {
            // Assigning the property rather than the field is what triggers the redraw.
            CurrentStep = currentStep;
        }
        #endregion


        /// <summary>
        /// The step number drives everything in showStep, from cycle detection to the colour blend
        /// and the shape chosen.
        /// </summary>
        public int CurrentStep
        {
            // Returns the last step that was set, which is also the step currently drawn.
            get { return currentStep; }
            // Setting the step always redraws, even if the value is unchanged.
            set
            {
                // Stored before showStep, which reads the field and compares it with lastStep.
                currentStep = value;
                showStep();
            }
        }
        
        /// <summary>
        /// Backing field for IsInteractive, read again when ShowComplicationsWhenNotInteractive
        /// reruns the setup.
        /// </summary>
        private bool interactive = false;
        /// <summary>
        /// Setting true while already interactive detaches and reattaches every handler, so
        /// handlers are never doubled.
        /// </summary>
        public bool IsInteractive
        {
            get { return interactive; }
            set
            {
                // Stored first, because the setup call below receives this value as its activate
                // flag.
                interactive = value;
                // Rewires mouse handlers and feature visibility whenever the interactive flag is
                // set.
                setupMouseActivity(interactive, manikin);
            }
        }

        /// <summary>
        /// Only consulted in the non-interactive branch of setupMouseActivity.
        /// </summary>
        private bool showComplicationsWhenNotInteractive = false;
        /// <summary>
        /// Changing this while interactive has no visible effect until the control is made
        /// non-interactive.
        /// </summary>
        public bool ShowComplicationsWhenNotInteractive
        {
            get { return showComplicationsWhenNotInteractive; }
            set
            {
                // Stored before the setup call, which reads the field when hiding shapes.
                showComplicationsWhenNotInteractive = value;
                // Re-applied so complication shapes are hidden or kept when the control is not
                // interactive.
                setupMouseActivity(interactive, manikin);
            }
        }

        /// <summary>
        /// Tooltips show the current state of each complication, read back from the opacity of its
        /// shape, so they must be refreshed after every opacity change.
        /// </summary>
        private void UpdateTooltips()
        {
            // The on/off state is passed as the text of a bool, "True" or "False", and the
            // translator turns it into display text for that response; the shape and its click
            // area get the same tooltip.
            UpdateTooltip(CervicalMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_CERVICAL_INJURY), (Cervical.Opacity > 0).ToString()));
            UpdateTooltip(Cervical, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_CERVICAL_INJURY), (Cervical.Opacity > 0).ToString()));

            // Trismus and the foreign body follow the same pattern: state read from opacity
            // greater than 0, one translated text for both paths.
            UpdateTooltip(Trismus, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_TRISMUS), (Trismus.Opacity > 0).ToString()));
            UpdateTooltip(TrismusMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_TRISMUS), (Trismus.Opacity > 0).ToString()));
            
            UpdateTooltip(FBAO, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_FOREIGN_BODY), (FBAO.Opacity > 0).ToString()));
            UpdateTooltip(FBAOMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_FOREIGN_BODY), (FBAO.Opacity > 0).ToString()));
            
            // The enum map call returns a second value through an out parameter that is not used
            // here.
            string discardString;
            
            // Opacity state is turned back into the 0/50/100 scale, then mapped to the manikin's
            // display string via ReverseLookUp.
            string tongueValue = Tongue.Opacity == 1 ? "100" : (TongueHalf.Opacity == 1 ? "50" : "0");
            // ReverseLookUp turns the 0, 50 or 100 string into the manikin's own text for that
            // level; the same text goes to the half shape, the full shape and the click area.
            tongueValue = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA,out discardString, manikin).ReverseLookUp(tongueValue);
            UpdateTooltip(TongueHalf, tongueValue);
            UpdateTooltip(Tongue, tongueValue);
            UpdateTooltip(TongueMouse, tongueValue);

            UpdateTooltip(Pharynx, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PHARYNGEAL_RELAXED), (Pharynx.Opacity > 0).ToString()));
            UpdateTooltip(PharynxMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PHARYNGEAL_RELAXED), (Pharynx.Opacity > 0).ToString()));
            
            // Larynx uses the same full, half and none check as the tongue, with its own enum map.
            string larynxValue = Larynx.Opacity == 1 ? "100" : (LarynxHalf.Opacity == 1 ? "50" : "0");
            larynxValue = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM,out discardString, manikin).ReverseLookUp(larynxValue);
            UpdateTooltip(LarynxHalf, larynxValue);
            UpdateTooltip(Larynx, larynxValue);
            UpdateTooltip(LarynxMouse, larynxValue);

            // A pneumothorax side counts as tension whenever its overlay has any opacity,
            // otherwise as normal; both the overlay and its click area show the same text.
            UpdateTooltip(PneumathoraxLeft, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_LEFT), (PneumathoraxLeft.Opacity > 0 ? PneumothoraxEnum.TensionPneumothorax : PneumothoraxEnum.Normal).ToString()));
            UpdateTooltip(PneumathoraxLeftMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_LEFT), (PneumathoraxLeft.Opacity > 0 ? PneumothoraxEnum.TensionPneumothorax : PneumothoraxEnum.Normal).ToString()));
            
            UpdateTooltip(PneumathoraxRight, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_RIGHT), (PneumathoraxRight.Opacity > 0 ? PneumothoraxEnum.TensionPneumothorax : PneumothoraxEnum.Normal).ToString()));
            UpdateTooltip(PneumathoraxRightMouse, Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_RIGHT), (PneumathoraxRight.Opacity > 0 ? PneumothoraxEnum.TensionPneumothorax : PneumothoraxEnum.Normal).ToString()));
        }

        /// <summary>
        /// Keyed by the shape object; one entry is added per path the first time UpdateTooltip sees
        /// it and is never removed.
        /// </summary>
        private Dictionary<Path, string> tooltips = new Dictionary<Path, string>();
        /// <summary>
        /// Stores the XAML tooltip text the first time a path is seen, so repeated updates replace
        /// the ": value" suffix instead of appending to it.
        /// </summary>
        private void UpdateTooltip(Path path, string value)
        {
            // The path needs a tooltip from XAML before the first call, because this branch reads
            // it with ToString to keep as the base text.
            if (!tooltips.ContainsKey(path))
            {
                tooltips[path] = path.ToolTip.ToString();
            }

            // Example: a base text "T" and value "V" give "T: V", and a later value "W" gives "T:
            // W" rather than "T: V: W".
            path.ToolTip = tooltips[path] + ": " + value;
        }

        #region MouseEvents

        /// <summary>
        /// Adds or removes hover and click handlers and shows only the complications the manikin
        /// supports.
        /// </summary>
        private void setupMouseActivity(bool activate, ManikinNameEnum manikin)
        {
            // Handlers from an earlier interactive setup are removed first so each is attached
            // only once.
            if (activate && activateMouse)
            {
                // The recursive call with false detaches every handler and hides the clickable
                // areas; the code below then attaches them once and recomputes visibility.
                setupMouseActivity(false, manikin);
            }
            // Recorded before attaching, so the next call knows whether handlers are present.
            activateMouse = activate;
            if (activate)
            {
                // Enter and leave on the whole control share one handler that shows or hides the
                // indicator layer.
                MouseEnter += AirwayManikin_Mouse;
                MouseLeave += AirwayManikin_Mouse;

                // Enter and leave go to the same handler, which reads IsMouseOver to tell the two
                // cases apart rather than the event type.
                CervicalMouse.MouseEnter += CervicalMouse_Mouse;
                CervicalMouse.MouseLeave += CervicalMouse_Mouse;
                CervicalMouse.MouseLeftButtonUp += CervicalMouse_MouseLeftButtonUp;
                // Feature check per complication: the clickable area, its shape and its indicator
                // share one visibility.
                CervicalMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_CERVICAL_INJURY, manikin) ? Visibility.Visible : Visibility.Hidden;
                // The shape and the indicator copy the click area's visibility, so a manikin
                // without cervical injury hides all three.
                Cervical.Visibility = CervicalMouse.Visibility;
                CervicalIndicator.Visibility = CervicalMouse.Visibility;

                PneumathoraxRightMouse.MouseEnter += PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeave += PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeftButtonUp += PneumathoraxRightMouse_MouseLeftButtonUp;
                // The right pneumothorax check also sets PneumoRight, the compressed-lung shape
                // used by the right-side breath animation.
                PneumathoraxRightMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_RIGHT, manikin) ? Visibility.Visible : Visibility.Hidden;
                PneumathoraxRight.Visibility = PneumathoraxRightMouse.Visibility;
                PneumathoraxRightIndicator.Visibility = PneumathoraxRightMouse.Visibility;
                PneumoRight.Visibility = PneumathoraxRightMouse.Visibility;

                PneumathoraxLeftMouse.MouseEnter += PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeave += PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeftButtonUp += PneumathoraxLeftMouse_MouseLeftButtonUp;
                // The left side sets only its overlay and indicator; the left compressed-lung
                // shape is left to the animation code.
                PneumathoraxLeftMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_PNEUMOTHORAX_LEFT, manikin) ? Visibility.Visible : Visibility.Hidden;
                PneumathoraxLeft.Visibility = PneumathoraxLeftMouse.Visibility;
                PneumathoraxLeftIndicator.Visibility = PneumathoraxLeftMouse.Visibility;

                TongueMouse.MouseEnter += TongueMouse_Mouse;
                TongueMouse.MouseLeave += TongueMouse_Mouse;
                TongueMouse.MouseLeftButtonUp += TongueMouse_MouseLeftButtonUp;
                // TongueHalf is not part of this group; its visibility is set in
                // UpdateGUIFromCapabilities.
                TongueMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, manikin) ? Visibility.Visible : Visibility.Hidden;
                Tongue.Visibility = TongueMouse.Visibility;
                TongueIndicator.Visibility = TongueMouse.Visibility;

                StomaMouse.MouseEnter += StomaMouse_Mouse;
                StomaMouse.MouseLeave += StomaMouse_Mouse;
                StomaMouse.MouseLeftButtonUp += StomaMouse_MouseLeftButtonUp;
                // All five stoma shapes follow the feature, matching UpdateGUIDueToFeatureChange.
                StomaMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_STOMA, manikin) ? Visibility.Visible : Visibility.Hidden;
                Stoma.Visibility = StomaMouse.Visibility;
                StomaIndicator.Visibility = StomaMouse.Visibility;
                StomaOpen.Visibility = StomaMouse.Visibility;
                StomaHalf.Visibility = StomaMouse.Visibility;

                TrismusMouse.MouseEnter += TrismusMouse_Mouse;
                TrismusMouse.MouseLeave += TrismusMouse_Mouse;
                TrismusMouse.MouseLeftButtonUp += TrismusMouse_MouseLeftButtonUp;
                // Trismus follows the same attach and feature pattern as the entries above.
                TrismusMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_TRISMUS, manikin) ? Visibility.Visible : Visibility.Hidden;
                Trismus.Visibility = TrismusMouse.Visibility;
                TrismusIndicator.Visibility = TrismusMouse.Visibility;

                FBAOMouse.MouseEnter += FBAOMouse_Mouse;
                FBAOMouse.MouseLeave += FBAOMouse_Mouse;
                FBAOMouse.MouseLeftButtonUp += FBAOMouse_MouseLeftButtonUp;
                // The foreign body click area, its shape and its indicator follow the feature.
                FBAOMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_FOREIGN_BODY, manikin) ? Visibility.Visible : Visibility.Hidden;
                FBAO.Visibility = FBAOMouse.Visibility;
                FBAOIndicator.Visibility = FBAOMouse.Visibility;
                // The FBAO label is a second hit target with the same handlers as the FBAO shape.
                FBAOText.MouseEnter += FBAOMouse_Mouse;
                FBAOText.MouseLeave += FBAOMouse_Mouse;
                FBAOText.MouseLeftButtonUp += FBAOMouse_MouseLeftButtonUp;
                // The label's visibility follows the same feature check as the shape.
                FBAOText.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_FOREIGN_BODY, manikin) ? Visibility.Visible : Visibility.Hidden;
               
                PharynxMouse.MouseEnter += PharynxMouse_Mouse;
                PharynxMouse.MouseLeave += PharynxMouse_Mouse;
                PharynxMouse.MouseLeftButtonUp += PharynxMouse_MouseLeftButtonUp;
                // The pharynx entry mirrors the others: handlers first, then the feature-based
                // visibility.
                PharynxMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_PHARYNGEAL_RELAXED, manikin) ? Visibility.Visible : Visibility.Hidden;
                Pharynx.Visibility = PharynxMouse.Visibility;
                PharynxIndicator.Visibility = PharynxMouse.Visibility;

                LarynxMouse.MouseEnter += LarynxMouse_Mouse;
                LarynxMouse.MouseLeave += LarynxMouse_Mouse;
                LarynxMouse.MouseLeftButtonUp += LarynxMouse_MouseLeftButtonUp;
                // LarynxHalf keeps its current visibility; only the full shape and indicator
                // follow the click area.
                LarynxMouse.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, manikin) ? Visibility.Visible : Visibility.Hidden;
                Larynx.Visibility = LarynxMouse.Visibility;
                LarynxIndicator.Visibility = LarynxMouse.Visibility;
                
                // Indicators start transparent and are shown only while the mouse is over the
                // control, via AirwayManikin_Mouse.
                ComplicationIndicators.Opacity = 0;
                // Made visible but transparent, so it is in the layout and reacts once the hover
                // handler raises its opacity.
                ComplicationIndicators.Visibility = Visibility.Visible;
            }
            else
            {
                // Removing a handler that was never attached does nothing in C#, so this branch is
                // safe to run on a control that was never interactive.
                MouseEnter -= AirwayManikin_Mouse;
                MouseLeave -= AirwayManikin_Mouse;

                CervicalMouse.MouseEnter -= CervicalMouse_Mouse;
                CervicalMouse.MouseLeave -= CervicalMouse_Mouse;
                CervicalMouse.MouseLeftButtonUp -= CervicalMouse_MouseLeftButtonUp;
                // The cervical shape itself is only hidden further down, and only when
                // complications should not stay on screen.
                CervicalMouse.Visibility = Visibility.Hidden;
                CervicalIndicator.Visibility = Visibility.Hidden;

                PneumathoraxRightMouse.MouseEnter -= PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeave -= PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeftButtonUp -= PneumathoraxRightMouse_MouseLeftButtonUp;
                // Click areas and indicators are always hidden here; the coloured overlays are
                // decided by the block at the end.
                PneumathoraxRightMouse.Visibility = Visibility.Hidden;
                PneumathoraxRightIndicator.Visibility = Visibility.Hidden;

                PneumathoraxLeftMouse.MouseEnter -= PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeave -= PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeftButtonUp -= PneumathoraxLeftMouse_MouseLeftButtonUp;
                PneumathoraxLeftMouse.Visibility = Visibility.Hidden;
                PneumathoraxLeftIndicator.Visibility = Visibility.Hidden;

                TongueMouse.MouseEnter -= TongueMouse_Mouse;
                TongueMouse.MouseLeave -= TongueMouse_Mouse;
                TongueMouse.MouseLeftButtonUp -= TongueMouse_MouseLeftButtonUp;
                // TongueHalf is not hidden here, so a drawn half tongue stays on screen.
                TongueMouse.Visibility = Visibility.Hidden;
                TongueIndicator.Visibility = Visibility.Hidden;

                // The stoma click area keeps its visibility in this branch, although its handlers
                // are removed.
                StomaMouse.MouseEnter -= StomaMouse_Mouse;
                StomaMouse.MouseLeave -= StomaMouse_Mouse;
                StomaMouse.MouseLeftButtonUp -= StomaMouse_MouseLeftButtonUp;
                // The stoma shapes keep their visibility here; only the handlers and the indicator
                // are removed.
                StomaIndicator.Visibility = Visibility.Hidden;

                TrismusMouse.MouseEnter -= TrismusMouse_Mouse;
                TrismusMouse.MouseLeave -= TrismusMouse_Mouse;
                TrismusMouse.MouseLeftButtonUp -= TrismusMouse_MouseLeftButtonUp;
                TrismusMouse.Visibility = Visibility.Hidden;
                TrismusIndicator.Visibility = Visibility.Hidden;

                // The label loses its handlers but keeps its visibility and opacity, so a shown
                // FBAO label stays on screen.
                FBAOMouse.MouseEnter -= FBAOMouse_Mouse;
                FBAOMouse.MouseLeave -= FBAOMouse_Mouse;
                FBAOMouse.MouseLeftButtonUp -= FBAOMouse_MouseLeftButtonUp;
                FBAOMouse.Visibility = Visibility.Hidden;
                FBAOText.MouseEnter -= FBAOMouse_Mouse;
                FBAOText.MouseLeave -= FBAOMouse_Mouse;
                FBAOText.MouseLeftButtonUp -= FBAOMouse_MouseLeftButtonUp;
                FBAOIndicator.Visibility = Visibility.Hidden;

                PharynxMouse.MouseEnter -= PharynxMouse_Mouse;
                PharynxMouse.MouseLeave -= PharynxMouse_Mouse;
                PharynxMouse.MouseLeftButtonUp -= PharynxMouse_MouseLeftButtonUp;
                // Pharynx and larynx click areas and indicators are hidden like the others.
                PharynxMouse.Visibility = Visibility.Hidden;
                PharynxIndicator.Visibility = Visibility.Hidden;

                LarynxMouse.MouseEnter -= LarynxMouse_Mouse;
                LarynxMouse.MouseLeave -= LarynxMouse_Mouse;
                LarynxMouse.MouseLeftButtonUp -= LarynxMouse_MouseLeftButtonUp;
                LarynxMouse.Visibility = Visibility.Hidden;
                LarynxIndicator.Visibility = Visibility.Hidden;
                
                // When complications should stay visible while not interactive, the coloured
                // shapes are left as they are.
                if (!showComplicationsWhenNotInteractive)
                {
                    // Stoma shapes and the half shapes of tongue and larynx are not in this list
                    // and keep their visibility.
                    Cervical.Visibility = Visibility.Hidden;
                    PneumathoraxRight.Visibility = Visibility.Hidden;
                    PneumathoraxLeft.Visibility = Visibility.Hidden;
                    Tongue.Visibility = Visibility.Hidden;
                    Trismus.Visibility = Visibility.Hidden;
                    FBAO.Visibility = Visibility.Hidden;
                    Pharynx.Visibility = Visibility.Hidden;
                    Larynx.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Reports the toggled state, then clears the hover highlight so it does not cover the new
        /// state.
        /// </summary>
        private void LarynxMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The full shape is passed because OnAirwayIssueChange compares the argument with
            // Larynx by reference; the half shape would not be recognised.
            OnAirwayIssueChange(Larynx);
            // Clearing the hover highlight here keeps it from covering the shape until the next
            // hover event recomputes it.
            LarynxMouse.Opacity = 0;
        }

        private void PharynxMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click handler below repeats the pattern: report the clicked complication, then
            // clear that click area's highlight.
            OnAirwayIssueChange(Pharynx);
            PharynxMouse.Opacity = 0;
        }

        private void TrismusMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Trismus is a plain toggle, so the reported value is the opposite of its current
            // opacity state.
            OnAirwayIssueChange(Trismus);
            TrismusMouse.Opacity = 0;
        }

        private void FBAOMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Also attached to the FBAO label, so clicking the text toggles the foreign body too.
            OnAirwayIssueChange(FBAO);
            FBAOMouse.Opacity = 0;
        }

        private void TongueMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The tongue click goes through GetNextTongueValue, which steps through off, half and
            // full.
            OnAirwayIssueChange(Tongue);
            TongueMouse.Opacity = 0;
        }

        private void StomaMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The stoma click goes through GetNextStomaValue, which uses the inverted 100, 50, 0
            // scale.
            OnAirwayIssueChange(Stoma);
            StomaMouse.Opacity = 0;
        }

        private void PneumathoraxLeftMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The left pneumothorax switches between normal and tension; other pneumothorax values
            // are not produced by a click.
            OnAirwayIssueChange(PneumathoraxLeft);
            PneumathoraxLeftMouse.Opacity = 0;
        }

        private void PneumathoraxRightMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The right side uses the same two-state switch as the left.
            OnAirwayIssueChange(PneumathoraxRight);
            PneumathoraxRightMouse.Opacity = 0;
        }

        private void CervicalMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Cervical injury is a plain on/off toggle like pharynx and trismus.
            OnAirwayIssueChange(Cervical);
            CervicalMouse.Opacity = 0;
        }

        /// <summary>
        /// Used by every hover handler to give all shapes of one complication the same stroke.
        /// </summary>
        private void SetThickness(Path path, bool hover)
        {
            // With the defaults this is 4 when hovered and 2 otherwise.
            path.StrokeThickness = hover ? hoverThickness : baseThickness;
        }

        /// <summary>
        /// Runs on both enter and leave, so every state is computed from IsMouseOver at that
        /// moment.
        /// </summary>
        private void LarynxMouse_Mouse(object sender, MouseEventArgs e)
        {
            // The hover highlight appears only when the complication is off; the thicker stroke is
            // shown whenever any of the related shapes is under the mouse.
            LarynxMouse.Opacity = LarynxMouse.IsMouseOver && Larynx.Opacity == 0 && LarynxHalf.Opacity == 0 ? hoverOpacity : 0;
            // All three larynx paths get the same thickness, so the highlight covers the whole
            // group whichever part is under the mouse.
            SetThickness(Larynx, LarynxMouse.IsMouseOver || Larynx.IsMouseOver || LarynxHalf.IsMouseOver);
            SetThickness(LarynxMouse, LarynxMouse.IsMouseOver || Larynx.IsMouseOver || LarynxHalf.IsMouseOver);
            SetThickness(LarynxHalf, LarynxMouse.IsMouseOver || Larynx.IsMouseOver || LarynxHalf.IsMouseOver);
        }

        /// <summary>
        /// Pharynx has no half shape, so only two paths share the stroke.
        /// </summary>
        private void PharynxMouse_Mouse(object sender, MouseEventArgs e)
        {
            // The highlight appears only when the pharynx is off, so hovering over an active
            // complication shows only the thicker stroke.
            PharynxMouse.Opacity = PharynxMouse.IsMouseOver && Pharynx.Opacity == 0 ? hoverOpacity : 0;
            SetThickness(Pharynx, PharynxMouse.IsMouseOver || Pharynx.IsMouseOver);
            SetThickness(PharynxMouse, PharynxMouse.IsMouseOver || Pharynx.IsMouseOver);
        }

        private void TrismusMouse_Mouse(object sender, MouseEventArgs e)
        {
            // Trismus follows the same two-path pattern as the pharynx.
            TrismusMouse.Opacity = TrismusMouse.IsMouseOver && Trismus.Opacity == 0 ? hoverOpacity : 0;
            SetThickness(Trismus, TrismusMouse.IsMouseOver || Trismus.IsMouseOver);
            SetThickness(TrismusMouse, TrismusMouse.IsMouseOver || Trismus.IsMouseOver);
        }

        private void FBAOMouse_Mouse(object sender, MouseEventArgs e)
        {
            // Hovering the label counts as hovering the FBAO shape, and the label stays visible
            // while FBAO is active.
            FBAOMouse.Opacity = (FBAOMouse.IsMouseOver || FBAOText.IsMouseOver) && FBAO.Opacity == 0 ? hoverOpacity : 0;
            // The stroke checks the click area and shape only; hovering the label changes the fill
            // highlight and label opacity but not the thickness.
            SetThickness(FBAO, FBAOMouse.IsMouseOver || FBAO.IsMouseOver);
            SetThickness(FBAOMouse, FBAOMouse.IsMouseOver || FBAO.IsMouseOver);
            // Example: with FBAO active and the mouse away, the label stays at hoverOpacity, 0.7
            // by default, on every hover event.
            FBAOText.Opacity = (FBAOMouse.IsMouseOver || FBAOText.IsMouseOver || FBAO.Opacity == 1) ? hoverOpacity : 0;
        }

        private void TongueMouse_Mouse(object sender, MouseEventArgs e)
        {
            // The highlight requires both the full and half tongue shapes to be off.
            TongueMouse.Opacity = TongueMouse.IsMouseOver && Tongue.Opacity == 0 && TongueHalf.Opacity == 0  ? hoverOpacity : 0;
            SetThickness(Tongue, TongueMouse.IsMouseOver || Tongue.IsMouseOver || TongueHalf.IsMouseOver);
            SetThickness(TongueMouse, TongueMouse.IsMouseOver || Tongue.IsMouseOver || TongueHalf.IsMouseOver);
            SetThickness(TongueHalf, TongueMouse.IsMouseOver || Tongue.IsMouseOver || TongueHalf.IsMouseOver);
        }

        private void StomaMouse_Mouse(object sender, MouseEventArgs e)
        {
            // Stoma uses the same three-path pattern; with its inverted scale, the highlight shows
            // only when neither stoma shape is drawn.
            StomaMouse.Opacity = StomaMouse.IsMouseOver && Stoma.Opacity == 0 && StomaHalf.Opacity == 0  ? hoverOpacity : 0;
            SetThickness(Stoma, StomaMouse.IsMouseOver || Stoma.IsMouseOver || StomaHalf.IsMouseOver);
            SetThickness(StomaMouse, StomaMouse.IsMouseOver || Stoma.IsMouseOver || StomaHalf.IsMouseOver);
            SetThickness(StomaHalf, StomaMouse.IsMouseOver || Stoma.IsMouseOver || StomaHalf.IsMouseOver);
        }

        private void PneumathoraxLeftMouse_Mouse(object sender, MouseEventArgs e)
        {
            // Each pneumothorax side is highlighted only when its own overlay is off.
            PneumathoraxLeftMouse.Opacity = PneumathoraxLeftMouse.IsMouseOver && PneumathoraxLeft.Opacity == 0 ? hoverOpacity : 0;
            SetThickness(PneumathoraxLeft, PneumathoraxLeftMouse.IsMouseOver || PneumathoraxLeft.IsMouseOver);
            SetThickness(PneumathoraxLeftMouse, PneumathoraxLeftMouse.IsMouseOver || PneumathoraxLeft.IsMouseOver);
        }

        private void PneumathoraxRightMouse_Mouse(object sender, MouseEventArgs e)
        {
            PneumathoraxRightMouse.Opacity = PneumathoraxRightMouse.IsMouseOver && PneumathoraxRight.Opacity == 0 ? hoverOpacity : 0;
            SetThickness(PneumathoraxRight, PneumathoraxRightMouse.IsMouseOver || PneumathoraxRight.IsMouseOver);
            SetThickness(PneumathoraxRightMouse, PneumathoraxRightMouse.IsMouseOver || PneumathoraxRight.IsMouseOver);            
        }

        private void CervicalMouse_Mouse(object sender, MouseEventArgs e)
        {
            // Cervical follows the same two-path pattern.
            CervicalMouse.Opacity = CervicalMouse.IsMouseOver && Cervical.Opacity == 0 ? hoverOpacity : 0;
            SetThickness(Cervical, CervicalMouse.IsMouseOver || Cervical.IsMouseOver);
            SetThickness(CervicalMouse, CervicalMouse.IsMouseOver || Cervical.IsMouseOver);            
        }

        /// <summary>
        /// Shows the indicator layer at its XAML opacity while the mouse is over the control, and
        /// hides it otherwise.
        /// </summary>
        private void AirwayManikin_Mouse(object sender, MouseEventArgs e)
        {
            // Only attached while interactive, so the indicators stay at opacity 0 otherwise.
            ComplicationIndicators.Opacity = IsMouseOver ? complicationOpacity : 0;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the full airway state after a click or through
        /// SimulateUserChangeAirwayIssue; subscribers are expected to send the state back through
        /// the Change methods.
        /// </summary>
        public event EventListener<AirwayIssueArgs> AirwayIssueChange;

        /// <summary>
        /// Write-only setters driven by simulator updates; each sets the shape opacity and
        /// refreshes tooltips, and none raises AirwayIssueChange.
        /// </summary>
        public bool LarynxVisible
        {
            // Opacity is the stored state: GetLarynxValue and the tooltip code read it back as
            // exactly 1 or 0.
            set
            {
                Larynx.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool LarynxHalfVisible
        {
            set
            {
                // Independent of LarynxVisible; the airway handlers set both so that at most one
                // is 1.
                LarynxHalf.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        /// <summary>
        /// The getter is read by setOutline to choose between the pneumothorax outlines.
        /// </summary>
        public bool PneumoLeftVisible
        {
            // Read back from opacity, so only an exact 1 counts as visible.
            get { return PneumathoraxLeft.Opacity == 1; }
            set
            {
                // Setting the opacity before setOutline matters, because setOutline reads it
                // through the getter.
                PneumathoraxLeft.Opacity = value ? 1 : 0;
                // The outline depends on the pneumothorax state, so it is refreshed with it;
                // setOutline may skip this during an animation.
                setOutline();
                UpdateTooltips();
            }
        }

        public bool PneumoRightVisible
        {
            get { return PneumathoraxRight.Opacity == 1; }
            set
            {
                // The outline chosen here stays until the next breath step redraws outlines for
                // the current animation type.
                PneumathoraxRight.Opacity = value ? 1 : 0;
                setOutline();
                UpdateTooltips();
            }
        }

        /// <summary>
        /// Set by simulator updates and read only when a new breath cycle starts in showStep.
        /// </summary>
        public bool LeftLungCompressed { get; set; }
        /// <summary>
        /// These flags are separate from the overlays: any non-normal value compresses the lung
        /// even when no overlay is drawn.
        /// </summary>
        public bool RightLungCompressed { get; set; }

        public bool PharynxVisible
        {
            set
            {
                // Pharynx opacity is read back by the click and tooltip code, so these setters and
                // the shape state stay in sync.
                Pharynx.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool TongueVisible
        {
            set
            {
                // Tongue and TongueHalf are written separately; GetTongueValue gives the full
                // shape priority if both are 1.
                Tongue.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool TongueHalfVisible
        {
            set
            {
                TongueHalf.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool CervicalVisible
        {
            set
            {
                // Cervical, trismus and foreign body all use opacity 1 for on and 0 for off.
                Cervical.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool TrismusVisible
        {
            set
            {
                Trismus.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool FBAOVisible
        {
            set
            {                
                // The label's opacity may be changed again by the FBAO hover handler until the
                // next update.
                FBAO.Opacity = value ? 1 : 0;
                // The label is shown together with the shape so the obstruction is named on
                // screen.
                FBAOText.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool OverlayVisible
        {
            set
            {
                // Uses Visibility rather than opacity, and refreshes no tooltip, because the
                // overlay is not a complication.
                Overlay.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool StomaVisible
        {
            set
            {
                // Stoma opacity means the inverse of the stoma value: 1 stands for a low value.
                Stoma.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        public bool StomaHalfVisible
        {
            set
            {
                StomaHalf.Opacity = value ? 1 : 0;
                UpdateTooltips();
            }
        }

        /// <summary>
        /// Kept in a field so OnAirwayIssueChange can report it unchanged with each click.
        /// </summary>
        private bool _airFlowBlocked = false;
        public bool AirFlowBlocked
        {
            get { return _airFlowBlocked; }
            set
            {
                _airFlowBlocked = value;
                // Each outline owns its own brush from XAML, so changing Fill.Opacity turns on the
                // red fill without touching the stroke.
                Outline.Fill.Opacity = value ? 1 : 0;
                // The same flag drives all the pneumothorax and stomach outlines, so the fill is
                // right whichever outline setOutline or a step shows.
                Outline_PneumaRight.Fill.Opacity = value ? 1 : 0;
                Outline_PneumaRightOuter.Fill.Opacity = value ? 1 : 0;
                Outline_PneumaLeft.Fill.Opacity = value ? 1 : 0;
                Outline_PneumaLeftOuter.Fill.Opacity = value ? 1 : 0;
                OutlinePneuma.Fill.Opacity = value ? 1 : 0;
                OutlinePneuma_Outer.Fill.Opacity = value ? 1 : 0;
                OutlineStomach1.Fill.Opacity = value ? 1 : 0;
                OutlineStomach2.Fill.Opacity = value ? 1 : 0;
                OutlineStomach3.Fill.Opacity = value ? 1 : 0;
                OutlineStomach4.Fill.Opacity = value ? 1 : 0;
                OutlineStomach5.Fill.Opacity = value ? 1 : 0;
            }
        }

        #endregion

        /// <summary>
        /// Snaps the displayed tongue level (0, 50 or 100) to a value the manikin supports: the
        /// first choice whose mapped value is equal or higher. Example: with mapped choices 0 and
        /// 100, a half state of 50 reports 100.
        /// </summary>
        protected int GetTongueValue()
        {
            // Full shape wins over half shape; example: Tongue at 0 and TongueHalf at 1 give 50.
            int value = Tongue.Opacity == 1 ? 100 : (TongueHalf.Opacity == 1 ? 50 : 0);
            // The choices come from the capabilities model per manikin; their order decides which
            // value the loop below picks.
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, manikin);
            // A manikin without tongue choices always reports 0.
            if (choices == null)
            {
                // Returned before the enum map is fetched, so no map is needed for such manikins.
                return 0;
            }
            string discardString;
            IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, out discardString, manikin);
            // The first choice whose mapped value is equal to or above the displayed value wins;
            // example: mapped 0, 50, 100 with displayed 50 stops at the second choice.
            foreach (string c in choices)
            {
                // The mapped text must parse as an integer; a non-numeric value makes int.Parse
                // throw.
                int v = int.Parse(enumMap.LookUp(c));
                if (v == value)
                {
                    // An exact match returns the displayed value itself, which equals v here.
                    return value;
                }
                
                if (v > value)
                {
                    // A higher value is returned at once, so later, closer choices are not
                    // considered.
                    return v;
                }
            }

            // If no choice reaches the displayed value, the first choice string is parsed as is.
            return int.Parse(choices[0]);
        }

        /// <summary>
        /// Value after one click: off goes to 50, half goes to 100, full goes back to 0, then
        /// snapped to the supported choices like GetTongueValue.
        /// </summary>
        protected int GetNextTongueValue()
        {
            // Example: the half shape showing gives 100; with mapped choices 0 and 100, the loop
            // returns 100 and the click goes from half to full.
            int value = Tongue.Opacity == 1 ? 0 : (TongueHalf.Opacity == 1 ? 100 : 50);
            // Unlike GetTongueValue there is no null check before the loop here.
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, manikin);
            string discardString;
            IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_TONGUE_OEDEMA, out discardString, manikin);
            // Same snapping loop as GetTongueValue, applied to the next value instead of the
            // current one.
            foreach (string c in choices)
            {
                int v = int.Parse(enumMap.LookUp(c));
                if (v == value)
                {
                    return value;
                }
                
                if (v > value)
                {
                    return v;
                }
            }

            // Example: full shape showing gives 0; if the first mapped choice is 0 the loop
            // returns 0 on the first pass.
            return int.Parse(choices[0]);
        }

        /// <summary>
        /// Reports the stoma value the current drawing stands for, snapped to the manikin's
        /// choices.
        /// </summary>
        protected int GetStomaValue()
        {
            // Stoma is inverted: the full shape means 0, the half shape 50 and no shape 100.
            int value = Stoma.Opacity == 1 ? 0 : (StomaHalf.Opacity == 1 ? 50 : 100);
            // The same choices list as GetNextStomaValue, read per call.
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_STOMA, manikin);
            if (choices == null)
            {
                // Without choices the manikin default value is reported instead of the drawn
                // state.
                return int.Parse(ManikinCapabilitiesModel.get().GetDefaultValue(AllResponsesEnum.AIRWAY_STATUS_STOMA, manikin));
            }
            // Reached only when the manikin has stoma choices.
            string discardString;
            IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_STOMA, out discardString, manikin);
            foreach (string c in choices)
            {
                // Example: no stoma shape gives 100; with mapped choices 0 and 100 the loop
                // returns 100 at the second choice.
                int v = int.Parse(enumMap.LookUp(c));
                if (v == value)
                {
                    return value;
                }
                
                if (v > value)
                {
                    return v;
                }
            }

            // The first choice is parsed as stored, not through the enum map.
            return int.Parse(choices[0]);
        }

        /// <summary>
        /// Reports the stoma value a click should set, snapped to the manikin's choices.
        /// </summary>
        protected int GetNextStomaValue()
        {
            // Click cycle for stoma: none (100) goes to 50, half goes to 0, full goes back to 100.
            int value = Stoma.Opacity == 1 ? 100 : (StomaHalf.Opacity == 1 ? 0 : 50);
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_STOMA, manikin);
            string discardString;
            IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_STOMA, out discardString, manikin);
            // Example: no stoma shape gives 50; with mapped choices 0 and 100, 0 is neither equal
            // nor higher and 100 is returned, so the click goes straight to the smallest opening.
            foreach (string c in choices)
            {
                int v = int.Parse(enumMap.LookUp(c));
                if (v == value)
                {
                    return value;
                }
                
                if (v > value)
                {
                    return v;
                }
            }

            // Reached when every mapped choice is below the next value; example: next 100 with
            // mapped choices 0 and 50.
            return int.Parse(choices[0]);
        }

        /// <summary>
        /// Reports the current laryngospasm value for the click message.
        /// </summary>
        protected int GetLarynxValue()
        {
            // Manikins without the laryngospasm feature only report 0 or 100, from the full shape
            // alone.
            if (ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, manikin))
            {
                // Half state 50 is only considered for manikins with the feature.
                int value = Larynx.Opacity == 1 ? 100 : (LarynxHalf.Opacity == 1 ? 50 : 0);
                // Choices are fetched only inside the feature branch.
                List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, manikin);
                if (choices == null)
                {
                    // Without choices the larynx is reported as 0, as the tongue is.
                    return 0;
                }
                string discardString;
                IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, out discardString, manikin);
                // Same first-equal-or-higher loop as the other value getters.
                foreach (string c in choices)
                {
                    int v = int.Parse(enumMap.LookUp(c));
                    if (v == value)
                    {
                        return value;
                    }
                    
                    if (v > value)
                    {
                        return v;
                    }
                }

                return int.Parse(choices[0]);
            }
            else
            {
                // Only the full shape counts in this branch; a drawn half shape reports 0.
                if (Larynx.Opacity == 1)
                {
                    return 100;
                }

                return 0;
            }
        }

        /// <summary>
        /// Reports the laryngospasm value a click should set.
        /// </summary>
        protected int GetNextLarynxValue()
        {
            // Click cycle for larynx: off goes to 50, half to 100, full back to 0.
            int value = Larynx.Opacity == 1 ? 0 : (LarynxHalf.Opacity == 1 ? 100 : 50);
            // Choices and enum map are read without the feature check used in GetLarynxValue.
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, manikin);
            string discardString;
            IEnumMap enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.AIRWAY_STATUS_LARYNGOSPASM, out discardString, manikin);
            // Example: larynx off gives 50; with mapped choices 0, 50, 100 the loop returns 50.
            foreach (string c in choices)
            {
                int v = int.Parse(enumMap.LookUp(c));
                if (v == value)
                {
                    return value;
                }
                
                if (v > value)
                {
                    return v;
                }
            }

            // Parsed as stored, like the other fallbacks.
            return int.Parse(choices[0]);
        }

        /// <summary>
        /// Builds the full airway state with only the clicked complication toggled and raises
        /// AirwayIssueChange; the drawing itself only changes when the simulator sends the new
        /// state back.
        /// </summary>
        protected void OnAirwayIssueChange(Path changed)
        {
            // The full state is built only when someone listens; the tooltip refresh below runs
            // either way.
            if (AirwayIssueChange != null)
            {
                // Only the clicked item uses its next value; all others report their current state
                // so the message does not change them.
                int tongue = (changed == Tongue ? GetNextTongueValue() : GetTongueValue());
                // Only the clicked item calls its Next getter; the others report their current
                // snapped value.
                int larynx = (changed == Larynx ? GetNextLarynxValue() : GetLarynxValue());
                // Stoma values are on the inverted scale in both getters.
                int stoma = (changed == Stoma ? GetNextStomaValue() : GetStomaValue());

                // For the two pneumothorax sides a click switches between Normal and tension only.
                var args = new AirwayIssueArgs(
                    (PneumathoraxLeft == changed ? (PneumathoraxLeft.Opacity == 1 ? PneumothoraxEnumToString(PneumothoraxEnum.Normal) : PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax)) : (PneumathoraxLeft.Opacity == 1 ? PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax) : PneumothoraxEnumToString(PneumothoraxEnum.Normal))),
                    (PneumathoraxRight == changed ? (PneumathoraxRight.Opacity == 1 ? PneumothoraxEnumToString(PneumothoraxEnum.Normal) : PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax)) : (PneumathoraxRight.Opacity == 1 ? PneumothoraxEnumToString(PneumothoraxEnum.TensionPneumothorax) : PneumothoraxEnumToString(PneumothoraxEnum.Normal))),
                    larynx,
                    (Pharynx == changed ? Pharynx.Opacity != 1 : Pharynx.Opacity == 1),
                    tongue,
                    (Cervical == changed ? Cervical.Opacity != 1 : Cervical.Opacity == 1),
                    (Trismus == changed ? Trismus.Opacity != 1 : Trismus.Opacity == 1),
                    (FBAO == changed ? FBAO.Opacity != 1 : FBAO.Opacity == 1),
                    AirFlowBlocked,
                    stoma);

                // The shapes are not changed here; a subscriber has to send the new state back for
                // the drawing to follow.
                AirwayIssueChange(args);
            }
            // Runs even when nobody listens, so the tooltips still match the drawn state.
            UpdateTooltips();
        }

        /// <summary>
        /// Draws the resting outline for the current state, in priority order: intubation, both
        /// pneumothoraces, one side, stomach distention, overventilation, then the plain outline.
        /// </summary>
        private void setOutline()
        {
            // bug 17411: Prevent renderer from messing up when switching from outline during animations to plain outline.
            if (DateTime.Now.Subtract(lastStepTime).TotalSeconds < 1.0)
            {
                // Example: with breath steps arriving every few hundred milliseconds, this always
                // returns and the outline is left to the step methods.
                return;
            }

            // All outlines are hidden first so only one outline set is visible at a time.
            clearOutlines();

            // Intubation uses the plain outline, so it takes priority over any pneumothorax
            // outline in the resting drawing.
            if (HasRightStemIntubation)
            {
                Outline.Visibility = Visibility.Visible;
            }
            else if (PneumoLeftVisible && PneumoRightVisible)
            {
                // Both pneumothoraces need the inner and outer outline paths together.
                OutlinePneuma.Visibility = Visibility.Visible;                
                OutlinePneuma_Outer.Visibility = Visibility.Visible;                
            }
            else if (PneumoLeftVisible)
            {
                // The left-only outline also has an inner and an outer path.
                Outline_PneumaLeft.Visibility = Visibility.Visible;                
                Outline_PneumaLeftOuter.Visibility = Visibility.Visible;                
            }
            else if (PneumoRightVisible)
            {
                // The right-only outline mirrors the left one.
                Outline_PneumaRight.Visibility = Visibility.Visible;                
                Outline_PneumaRightOuter.Visibility = Visibility.Visible;                
            }
            else if (HasStomachDistention)
            {
                // The resting distended stomach pairs outline 5 with stomach shape 7.
                OutlineStomach5.Visibility = Visibility.Visible;
                Stomach7.Visibility = Visibility.Visible;
            }
            else if (HasOverVentilation)
            {
                // The resting overventilation drawing pairs outline 1 with stomach shape 1, the
                // same pair the overvent animation shows at rest.
                OutlineStomach1.Visibility = Visibility.Visible;
                Stomach1.Visibility = Visibility.Visible;
            }
            else
            {
                // Plain outline when no listed complication is active.
                Outline.Visibility = Visibility.Visible;
            }
        }

        #region Capabilities

        /// <summary>
        /// The priority in setOutline differs from the animation choice in showStep: here
        /// intubation and pneumothorax come before stomach distention.
        /// </summary>
        public bool HasStomachDistention { get { return hasStomach; }
            // Changing this redraws the outline and the current step; the animation type itself
            // only changes at the next cycle start.
            set { hasStomach = value; setOutline();  showStep(); } }

        /// <summary>
        /// Setting this redraws the outline and current step; the intubation animation starts with
        /// the next breath.
        /// </summary>
        public bool HasRightStemIntubation { get { return rightStemIntubation; }
            set { rightStemIntubation = value; setOutline(); showStep(); } }

        /// <summary>
        /// Overventilation changes the outline at once and the animation from the next breath.
        /// </summary>
        public bool HasOverVentilation { get { return hasOvervent; }
            set { hasOvervent = value; setOutline(); showStep(); } }

        /// <summary>
        /// Assigning this does not redraw anything.
        /// </summary>
        public bool HasResistance { get { return hasResistance; }
            // Also recomputed at every cycle start in showStep from the two percentages, which
            // overwrites a value set here.
            set { hasResistance = value; } }

        /// <summary>
        /// Plain stored values; showStep buckets them at the next cycle start.
        /// </summary>
        public int ResistanceLeftPercent { get { return resistanceLeftPercent; }
            set { resistanceLeftPercent = value; } }


        /// <summary>
        /// The right side is bucketed separately, so the two lungs can be drawn with different
        /// resistance.
        /// </summary>
        public int ResistanceRightPercent { get { return resistanceRightPercent; }
            set { resistanceRightPercent = value; } }
        #endregion


        /// <summary>
        /// Backing field for AssistedVentilations.
        /// </summary>
        private bool assistedVentilations;
        /// <summary>
        /// Set by BagMaskVentilationChange; read by nothing else in this class.
        /// </summary>
        public bool AssistedVentilations
        {
            get { return assistedVentilations; }
            set
            {
                assistedVentilations = value;
                // The text is the only visual effect of this flag.
                AssistedVentilationsText.Visibility = assistedVentilations ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Draws one step of the breath cycle. A cycle is roughly steps 0 to 50: inflow up to 14,
        /// holding around 15 to 34, outflow from 35 to 48.
        /// </summary>
        private void showStep()
        {
            // A step lower than the previous one, after the previous one passed 30, marks a new
            // breath; only then are the animation type and resistance buckets chosen, so changes
            // take effect on the next breath.
            if ((currentStep < lastStep && lastStep > 30) || !hasInited)
            {
                // This is a new cycle. Adjust the amnimation properties.
                useResistanceLeftPercent = (resistanceLeftPercent < 25) ? 0 : ((resistanceLeftPercent < 50) ? 33 : ((resistanceLeftPercent < 75) ? 67 : 100));
                // Resistance is rounded into four buckets for the drawing: below 25 gives 0, 25 to
                // 49 gives 33, 50 to 74 gives 67, 75 and above 100. Example: 60 uses the 67
                // drawing.
                useResistanceRightPercent = (resistanceRightPercent < 25) ? 0 : ((resistanceRightPercent < 50) ? 33 : ((resistanceRightPercent < 75) ? 67 : 100));
                // Uses the raw percentages, so any resistance above 0 selects the resistance
                // animation even when it rounds to the 0 bucket.
                HasResistance = ResistanceLeftPercent > 0 || ResistanceRightPercent > 0;
                // Stomach distention has the highest priority, then intubation, pneumothorax,
                // overventilation and resistance.
                if (HasStomachDistention)
                {
                    // Stomach distention draws the normal breath, and the full stomach is added
                    // after the switch only when the airway service reports inflation.
                    currentAnimationType = AnimationType.STOMACH;
                }
                else if (HasRightStemIntubation)
                {
                    // Intubation comes second, ahead of any lung compression.
                    currentAnimationType = AnimationType.INTUBATION;
                }
                else if (LeftLungCompressed && RightLungCompressed)
                {
                    // Both compressed lungs take priority over a single side.
                    currentAnimationType = AnimationType.PNEUMOTHORAX_BOTH;
                }
                else if (LeftLungCompressed)
                {
                    currentAnimationType = AnimationType.PNEUMOTHORAX_LEFT;
                }
                else if (RightLungCompressed)
                {
                    currentAnimationType = AnimationType.PNEUMOTHORAX_RIGHT;
                }
                else if (HasOverVentilation)
                {
                    // Overventilation only applies when no stomach, intubation or pneumothorax
                    // state is set.
                    currentAnimationType = AnimationType.OVERVENT;
                }
                else if (HasResistance)
                {
                    // Resistance is the last choice, so any complication above hides the
                    // resistance drawing.
                    currentAnimationType = AnimationType.RESISTANCE;
                }
                else
                {
                    // NORMAL is also the value on the first cycle when no flag is set.
                    currentAnimationType = AnimationType.NORMAL;
                }
                // Set here so later steps in the same breath keep the chosen type.
                hasInited = true;
            }


            // Example: step 12 adds a quarter of the delta, step 13 half, step 14 three quarters,
            // and step 15 reaches FILL_COLOR_PERFECT.
            if (currentStep > 11 && currentStep < 16)
            {
                // Change to a PEEP color intensity.
                currentColorFill = startColorFill + deltaColorFill * (((float)currentStep - (float)11) / ((float)15 - (float)11));
            }
            else if (currentStep > 15 && currentStep < 21)
            {
                // Steps 16 to 20 blend from FILL_COLOR_PERFECT towards FILL_COLOR_OVERVENT; step
                // 18 reaches the overvent colour exactly. Example: step 17 adds two thirds of the
                // difference.
                currentColorFill = FILL_COLOR_PERFECT + overColorFill * (((float)currentStep - (float)15) / ((float)18 - (float)15));
            }
            else if (currentStep < 12 || currentStep == 50)
            {
                // Steps 21 to 49 keep the colour of the last step; step 50 and all steps below 12
                // reset to the start colour.
                currentColorFill = startColorFill;
            }
            
            // bug 11844: Fixes changing the color one step too late when it should be removed.
            ((SolidColorBrush)Breath1.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath2.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath3.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath4.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath5.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath6.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath7.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath8.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath9.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath10.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath11.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath12.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath13.Fill).Color = currentColorFill;
            ((SolidColorBrush)Breath14.Fill).Color = currentColorFill;
            ((SolidColorBrush)LungLeft.Fill).Color = currentColorFill;
            ((SolidColorBrush)LungRight.Fill).Color = currentColorFill;

            // Each variant clears the animation layers and outlines before drawing its own step,
            // so only one step is ever visible.
            switch (currentAnimationType)
            {
                /*
                 *  Breath animation.
                 */
                case AnimationType.NORMAL:
                    // The normal breath inflates both lungs.
                    showNormalSteps(currentStep);
                    break;

                /*
                 *  Breath animation showing right stem intubation.
                 */
                case AnimationType.INTUBATION:
                    // Intubation inflates only the right lung and uses its own airway shapes from
                    // step 8.
                    showIntubationSteps(currentStep);
                    break;

                /*
                 *  Breath animation showing PNEUMATHORAX_BOTH.
                 */
                case AnimationType.PNEUMOTHORAX_BOTH:
                    // Both sides compressed uses the pneumothorax lung shapes for both lungs.
                    showPneumaBothSteps(currentStep);
                    break;

                /*
                 *  Breath animation showing PNEUMATHORAX_LEFT.
                 */
                case AnimationType.PNEUMOTHORAX_LEFT:
                    // The left variant draws the compressed left lung beside the normal right
                    // lung.
                    showPneumaLeftSteps(currentStep);
                    break;

                /*
                 *  Breath animation showing PNEUMATHORAX_RIGHT.
                 */
                case AnimationType.PNEUMOTHORAX_RIGHT:
                    // The right variant mirrors the left one.
                    showPneumaRightSteps(currentStep);
                    break;

                /*
                 *  Short inflation of the stomach.
                 */
                case AnimationType.STOMACH:
                    // Stomach distention uses the normal breath; the full stomach drawing is added
                    // after this switch.
                    showNormalSteps(currentStep);
                    break;

                /*
                 *  Overvent inflation of the stomach.
                 */
                case AnimationType.OVERVENT:
                    // Overventilation draws airflow into the stomach instead of the lungs.
                    showOverventSteps(currentStep);
                    break;

                /*
                 *  Resistance animation.
                 */
                case AnimationType.RESISTANCE:
                    // The resistance variant scales each lung on its own transform.
                    showResistanceSteps(currentStep);
                    break;

                default:
                    break;
            }

            // Runs after the step drawing, because each step clears the stomach shapes and the
            // inflated stomach must stay on top.
            if (SimulatorServiceFactory.Instance.GetService<AirwayService>().StomachInflationDetectedParam == true)
            {
                // Added after the step drawing, so it stays on top whatever variant ran.
                setInflationFullGraphics();
            }

            // Timestamp read by setOutline, which skips outline changes within one second of a
            // step.
            lastStepTime = DateTime.Now;
            // Recorded after drawing, so the next call can compare with this step to detect a new
            // cycle.
            lastStep = currentStep;
        }

        /*
         *  Updates the "normal" inflation step animation.
         */
        private void showNormalSteps(int step)
        {
            // Lung opacity is 1 - 0.9 * (n / 20) and scale is 1 - 0.5 * (k / 7). Example: step 8
            // gives opacity 0.1 and scale 0.5; step 14 gives opacity 0.595 and scale about 0.93.
            double deltaOpacity = 0.9;
            // Together with deltaOpacity these give the inflow and outflow values for the lungs.
            double deltaScale = 0.5;
            // One shared ScaleTransform from the resources scales both lungs together.
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            // Clearing also resets both lungs to the shared transform, which matters if the last
            // step was drawn by the resistance variant.
            clearGraphics(AnimationType.NORMAL);
            clearOutlines();

            // Normal breaths always show the plain outline, whatever setOutline drew last.
            Outline.Visibility = Visibility.Visible;
            
            switch (step)
            {
                case 0:
                    // Step 0 shows only the outline and no airflow.
                    break;
                case 1:
                    // Steps 1 to 7 show one airway segment each; the lungs stay hidden until step
                    // 8.
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    Breath8.Visibility = Visibility.Visible;
                    // Both lungs appear at step 8, nearly transparent and at half size.
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 9:
                    Breath9.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    // Step 9 gives opacity 0.145 and scale about 0.571.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 10:
                    Breath10.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    // Step 10 gives opacity 0.19 and scale about 0.643.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 11:
                    Breath11.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    // Step 11 gives opacity 0.235 and scale about 0.714.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 12:
                    Breath12.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    // Step 12 skips ahead in opacity, using 15/20 for 0.325, with scale about
                    // 0.786.
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 13:
                    Breath13.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    // Step 13 gives opacity 0.415 and scale about 0.857.
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 14:
                    Breath14.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (9.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;

                /*
                 *  Holding step.
                 */
                case 15:    // Holding Step
                case 16:
                case 17:
                case 18:
                // Steps 32 to 34 repeat the full-lung hold just before the outflow starts at 35.
                case 32:
                case 33:
                case 34:
                    // Holding steps draw the last airway segment with fully opaque lungs at full
                    // size, opacity 1 and scale 1.
                    Breath14.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (0.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (0.0 / 7.0);
                    break;

                // Outflow mirrors the inflow: steps 35 to 48 walk back from Breath14 to Breath1
                // with the same opacity and scale values.
                case 35:
                    // Step 35 repeats step 14's values, so the outflow starts from the same
                    // picture as the end of inflow.
                    Breath14.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (9.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 36:
                    Breath13.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 37:
                    Breath12.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 38:
                    Breath11.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 39:
                    Breath10.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 40:
                    Breath9.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 41:
                    Breath8.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    // Step 41 matches step 8, the last step with visible lungs.
                    LungLeft.Opacity = LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 42:
                    // From step 42 only the airway segments remain, walking back down to Breath1
                    // at step 48.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                // Steps not listed leave all breath shapes hidden.
                default:
                    break;
            }
        }

        /*
         *  Updates the "intubated" inflation step animation.
         */
        private void showIntubationSteps(int step)
        {
            // The same opacity and scale rules as the normal breath, applied to the right lung
            // only.
            double deltaOpacity = 0.9;
            double deltaScale = 0.5;
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            // Outlines are cleared before the animation layers here, the reverse of the normal
            // variant; both are cleared before anything is drawn.
            clearOutlines();
            Outline.Visibility = Visibility.Visible;

            // Resets both lungs to the shared transform and hides all animated shapes.
            clearGraphics(AnimationType.INTUBATION);

            switch (step)
            {
                case 0:
                    // Steps 0 to 7 match the normal breath, because the airway is shared up to
                    // that point.
                    break;
                case 1:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    // From step 8 the airflow takes the intubation path and only the right lung
                    // inflates.
                    Breath8_Intubation.Visibility = Visibility.Visible;
                    // The left lung stays hidden from clearGraphics, so only the right lung
                    // inflates.
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    // The shared transform is still changed for both lungs, but only the right one
                    // is visible.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 9:
                    Breath9_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 10:
                    Breath10_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 11:
                    Breath11_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 12:
                    Breath12_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 13:
                    Breath13_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 14:
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (9.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;

                /*
                 *  Holding step.
                 */
                case 15:
                    // Only step 15 holds here; steps 16 to 34 fall to the default and show the
                    // outline alone.
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (0.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (0.0 / 7.0);                    
                    break;
                case 35:
                    // Outflow starts at step 35 with step 14's values, as in the normal breath.
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (9.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 36:
                    Breath13_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 37:
                    Breath12_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 38:
                    Breath11_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 39:
                    Breath10_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 40:
                    Breath9_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 41:
                    Breath8_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 42:
                    // From step 42 the normal airway segments return, as the airflow leaves the
                    // intubation path.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /*
         *  Updates the left pneumathorax inflation step animation.
         */
        private void showPneumaLeftSteps(int step)
        {
            // The same opacity and scale rules, applied to the right lung and the compressed left
            // lung.
            double deltaOpacity = 0.9;
            double deltaScale = 0.5;
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            clearOutlines();
            // The left pneumothorax outline is shown for the whole breath, including steps 0 to 7.
            Outline_PneumaLeft.Visibility = Visibility.Visible;
            Outline_PneumaLeftOuter.Visibility = Visibility.Visible;

            // All animated shapes, including both compressed-lung shapes, are hidden before this
            // step is drawn.
            clearGraphics(AnimationType.PNEUMOTHORAX_LEFT);

            switch (step)
            {
                case 0:
                    break;
                case 1:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    Breath8_PneumaLeft.Visibility = Visibility.Visible;
                    // A lung whose resistance rounds to 100 is not drawn, even in the pneumothorax
                    // animation.
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // The compressed left side is drawn with the pneumothorax shape and fades in
                    // at the same rate as the right lung.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 9:
                    Breath9_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Step 9 gives opacity 0.145 and scale about 0.571 for both visible lungs.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 10:
                    Breath10_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 11:
                    Breath11_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 12:
                    Breath12_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Step 12 uses 16/20, giving opacity 0.28 rather than the normal breath's
                    // 0.325.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 13:
                    Breath13_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Step 13 gives opacity 0.325 and scale about 0.857.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 14:
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Step 14 gives opacity 0.415 and scale about 0.929.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;

                /*
                 *  Holding step.
                 */
                case 15:
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Holding opacity here is 1 - 0.9 * 0.5 = 0.55, so the lungs never reach full
                    // opacity in the pneumothorax animations.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (10.0 / 20.0);

                    // The holding step reaches full size even though opacity stops at 0.55.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (0.0 / 7.0);
                    break;
                case 35:
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    // Outflow at step 35 repeats step 14's values.
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 36:
                    Breath13_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 37:
                    Breath12_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 38:
                    Breath11_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 39:
                    Breath10_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 40:
                    Breath9_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 41:
                    Breath8_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = useResistanceRightPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    PneumoLeft.Visibility = useResistanceLeftPercent != 100 ? Visibility.Visible : Visibility.Hidden;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    // Step 41 matches step 8 before the lungs disappear at step 42.
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 42:
                    // Steps 42 to 48 walk the shared airway back down to Breath1.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /*
         *  Updates the right pneumathorax inflation step animation.
         */
        private void showPneumaRightSteps(int step)
        {
            // The right variant uses the same opacity and scale rules as the left one.
            double deltaOpacity = 0.9;
            double deltaScale = 0.5;
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            clearOutlines();
            // The right pneumothorax outline is shown for the whole breath.
            Outline_PneumaRight.Visibility = Visibility.Visible;
            Outline_PneumaRightOuter.Visibility = Visibility.Visible;

            // Clearing first hides every lung shape, so only the ones set below are drawn.
            clearGraphics(AnimationType.PNEUMOTHORAX_RIGHT);

            switch (step)
            {
                case 0:
                    break;
                case 1:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    Breath8_PneumaRight.Visibility = Visibility.Visible;
                    // This variant does not check the resistance buckets, so both the left lung
                    // and the compressed right lung are shown at every lung step.
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    // The left lung and the compressed right lung share one opacity per step.
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 9:
                    Breath9_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 10:
                    Breath10_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 11:
                    Breath11_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 12:
                    Breath12_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    // Step 12 uses 16/20 for opacity 0.28, as in the left variant.
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 13:
                    Breath13_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 14:
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 15:
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    // The hold stops at opacity 0.55 with full scale, matching the left variant.
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (10.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (0.0 / 7.0);
                    break;
                case 35:
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    // Outflow at step 35 uses step 14's values.
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 36:
                    Breath13_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 37:
                    Breath12_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 38:
                    Breath11_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 39:
                    Breath10_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 40:
                    Breath9_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 41:
                    Breath8_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 42:
                    // Lungs are gone from step 42 on, leaving only the shared airway.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /*
         *  Updates the pneumathorax on both sides inflation step animation.
         */
        private void showPneumaBothSteps(int step)
        {
            // The both-sides variant uses the same opacity and scale rules for both compressed
            // lungs.
            double deltaOpacity = 0.9;
            double deltaScale = 0.5;
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            clearOutlines();
            // The two-sided pneumothorax outline is shown for every step.
            OutlinePneuma.Visibility = Visibility.Visible;
            OutlinePneuma_Outer.Visibility = Visibility.Visible;

            // All animated shapes are hidden first, including the normal lungs, which this variant
            // never shows.
            clearGraphics(AnimationType.PNEUMOTHORAX_BOTH);

            switch (step)
            {
                case 0:
                    break;
                case 1:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    // Both sides use the pneumothorax shapes; the normal lungs stay hidden.
                    Breath8_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    // Both compressed lungs share one opacity and the shared transform.
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 9:
                    Breath9_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 10:
                    Breath10_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 11:
                    Breath11_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 12:
                    Breath12_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    // Step 12 again uses 16/20 for opacity 0.28.
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 13:
                    Breath13_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 14:
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;

                /*
                 *  Holding step.
                 */
                case 15:
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    // Holding opacity is 0.55 here as well.
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (10.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (0.0 / 7.0);
                    break;
                case 35:
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    // Outflow at step 35 repeats step 14's values.
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (13.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (1.0 / 7.0);
                    break;
                case 36:
                    Breath13_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (2.0 / 7.0);
                    break;
                case 37:
                    Breath12_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (3.0 / 7.0);
                    break;
                case 38:
                    Breath11_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                    break;
                case 39:
                    Breath10_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                    break;
                case 40:
                    Breath9_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                    break;
                case 41:
                    Breath8_Pneuma.Visibility = Visibility.Visible;
                    PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                    lungs.ScaleX = lungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                    break;
                case 42:
                    // From step 42 only the shared airway segments remain.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /*
         *  Updates the breath with overvent inflation step animation.
         */
        private void showOverventSteps(int step)
        {
            // No plain outline is shown in this variant; each step sets its own stomach outline.
            clearOutlines();
            // All animated shapes, including every stomach shape, are hidden before the step is
            // drawn.
            clearGraphics(AnimationType.OVERVENT);

            switch (step)
            {
                // Unlike the other variants the stomach outline is shown from step 0, and the
                // stomach shape grows from Stomach1 to Stomach4 between steps 12 and 14.
                case 0:
                    // Step 0 shows only the resting stomach with no airflow.
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    break;
                case 1:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    // Steps 1 to 11 add one overventilation airflow segment each above the resting
                    // stomach.
                    Overvent1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent8.Visibility = Visibility.Visible;
                    break;
                case 9:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent9.Visibility = Visibility.Visible;
                    break;
                case 10:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent10.Visibility = Visibility.Visible;
                    break;
                case 11:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent11.Visibility = Visibility.Visible;
                    break;
                case 12:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    // The stomach starts to grow at step 12 with a larger shape, still inside
                    // outline 1.
                    Stomach2.Visibility = Visibility.Visible;
                    Overvent12.Visibility = Visibility.Visible;
                    break;
                case 13:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach3.Visibility = Visibility.Visible;
                    Overvent13.Visibility = Visibility.Visible;
                    break;
                case 14:
                    // Step 14 switches to outline 2 and the largest stomach shape used here.
                    OutlineStomach2.Visibility = Visibility.Visible;
                    Stomach4.Visibility = Visibility.Visible;
                    Overvent14.Visibility = Visibility.Visible;
                    break;

                /*
                 * Holding step.
                 */
                case 15:
                    // The hold at step 15 repeats step 14.
                    OutlineStomach2.Visibility = Visibility.Visible;
                    Stomach4.Visibility = Visibility.Visible;
                    Overvent14.Visibility = Visibility.Visible;
                    break;
                // Steps 16 to 34 are not listed, so no stomach or outline is drawn between the
                // hold and step 35.
                case 35:
                    OutlineStomach2.Visibility = Visibility.Visible;
                    Stomach4.Visibility = Visibility.Visible;
                    Overvent14.Visibility = Visibility.Visible;
                    break;

                case 36:
                    // Outflow mirrors the inflow: step 36 matches step 13 and step 37 matches step
                    // 12.
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach3.Visibility = Visibility.Visible;
                    Overvent13.Visibility = Visibility.Visible;
                    break;
                case 37:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach2.Visibility = Visibility.Visible;
                    Overvent12.Visibility = Visibility.Visible;
                    break;
                case 38:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    // From step 38 the stomach is back to its resting shape while the airflow
                    // segments walk down to Overvent1.
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent11.Visibility = Visibility.Visible;
                    break;
                case 39:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent10.Visibility = Visibility.Visible;
                    break;
                case 40:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent9.Visibility = Visibility.Visible;
                    break;
                case 41:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent8.Visibility = Visibility.Visible;
                    break;
                case 42:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    Overvent1.Visibility = Visibility.Visible;
                    break;

                // Steps 49 and 50 keep the resting stomach outline after the airflow is gone.
                case 49:
                case 50:
                    // Steps 49 and 50 keep only the resting stomach, with no airflow.
                    OutlineStomach1.Visibility = Visibility.Visible;
                    Stomach1.Visibility = Visibility.Visible;
                    break;
                // Any other step, including 16 to 34, leaves the diagram empty in this variant.
                default:
                    break;
            }
        }

        /*
         *  Updates the breath with resistance inflation step animation.
         */
        private void showResistanceSteps(int step)
        {
            // The same base values as the other variants, but each lung gets its own scale.
            double deltaOpacity = 0.9;
            double deltaScale = 0.5;
            // These casts only read the current transforms; both are replaced below.
            ScaleTransform leftLungs = (ScaleTransform)LungLeft.RenderTransform;
            ScaleTransform rightLungs = (ScaleTransform)LungRight.RenderTransform;

            clearOutlines();
            // The plain outline is shown for every resistance step.
            Outline.Visibility = Visibility.Visible;

            clearGraphics(AnimationType.RESISTANCE);
            // Each lung gets its own transform so left and right can scale differently;
            // clearGraphics puts the shared resource back at the next step.
            leftLungs = new ScaleTransform(0.5, 0.5);
            LungLeft.RenderTransform = leftLungs;
            rightLungs = new ScaleTransform(0.5, 0.5);
            LungRight.RenderTransform = rightLungs;

            switch (step)
            {
                // Steps 0 to 7 match the normal breath.
                case 0:
                    break;
                case 1:
                    Breath1.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 4:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 5:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 6:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 7:
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 8:
                    // Airflow stops at Breath7 in the trachea; the Left and Right shapes show how
                    // far air reaches into each lung.
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    // Higher resistance buckets use smaller shape indices and smaller scales for
                    // the same step, so less air is shown. Example at step 14: bucket 0 scale 1 -
                    // 0.5 * 4/7 ≈ 0.71, bucket 33 about 0.64, bucket 67 about 0.57.
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            Left1.Visibility = Visibility.Visible;
                            // Step 8 gives opacity 0.1 and scale 0.5 for the 0, 33 and 67 buckets
                            // alike, so resistance only shows from step 9.
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 33:
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        // No bucket computes 50, so only 67 reaches this branch.
                        case 50:
                        case 67:
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        // Bucket 100 hides the lung entirely for the whole breath.
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    // The right lung uses its own bucket, so each side can show a different amount
                    // of air.
                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 33:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }
                    break;
                case 9:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 9, bucket 0: opacity 0.145 and scale about 0.536.
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.5 / 7.0);
                            break;
                        case 33:
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            // Bucket 33 keeps the same opacity and shape but a smaller scale,
                            // about 0.521.
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.7 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left1.Visibility = Visibility.Visible;
                            // Bucket 67 stays on the first shape with opacity 0.1225 and scale
                            // about 0.507.
                            LungLeft.Opacity = 1 - deltaOpacity * (19.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.9 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.5 / 7.0);
                            break;
                        case 33:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.7 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.9 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }
                    break;
                case 10:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 10, bucket 0: third shape, opacity 0.19 and scale about 0.571.
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 33:
                            Left2.Visibility = Visibility.Visible;
                            // Bucket 33 at step 10 gives opacity 0.1675 and scale about 0.543.
                            LungLeft.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left2.Visibility = Visibility.Visible;
                            // Bucket 67 at step 10 gives opacity 0.145 and scale about 0.514.
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.8 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 33:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.8 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 11:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 11, bucket 0: fourth shape, opacity 0.235 and scale about
                            // 0.607.
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.5 / 7.0);
                            break;
                        case 33:
                            Left3.Visibility = Visibility.Visible;
                            // Bucket 33 at step 11 gives opacity 0.19 and scale about 0.564.
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.1 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left2.Visibility = Visibility.Visible;
                            // Bucket 67 at step 11 gives opacity 0.1675 and scale about 0.529.
                            LungLeft.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.6 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right4.Visibility = Visibility.Visible;
                            // The integer 17 divided by 20.0 is computed in double, so this gives
                            // the same 0.235 as the left side.
                            LungRight.Opacity = 1 - deltaOpacity * (17 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.5 / 7.0);
                            break;
                        case 33:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.1 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.6 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 12:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            Left4.Visibility = Visibility.Visible;
                            // Step 12, bucket 0: opacity 0.28 and scale about 0.643, still on the
                            // fourth shape.
                            LungLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 33:
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            // Bucket 33 at step 12 gives opacity 0.235 and scale about 0.586.
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.8 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            // Bucket 67 at step 12 gives opacity 0.19 and scale about 0.543.
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 33:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.8 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 13:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            Left5.Visibility = Visibility.Visible;
                            // Step 13, bucket 0: fifth shape, opacity 0.37 and scale about 0.679.
                            LungLeft.Opacity = 1 - deltaOpacity * (14.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (4.5 / 7.0);
                            break;
                        case 33:
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            // Bucket 33 at step 13 gives opacity 0.28 and scale about 0.614.
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.5 / 20.0);
                            // Bucket 67 at step 13 gives opacity 0.2125 and scale about 0.557.
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.2 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (14.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (4.5 / 7.0);
                            break;
                        case 33:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (17.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.2 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                // Steps 14 and 15 share the deepest inflation; 16 to 34 are not listed and show no
                // airflow.
                case 14:
                case 15:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            Left6.Visibility = Visibility.Visible;
                            // Deepest point for bucket 0: sixth shape, opacity 0.46 and scale
                            // about 0.714.
                            LungLeft.Opacity = 1 - deltaOpacity * (12.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                            break;
                        case 33:
                            Left5.Visibility = Visibility.Visible;
                            // Bucket 33 peaks at the fifth shape with opacity 0.325.
                            LungLeft.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left4.Visibility = Visibility.Visible;
                            // Bucket 67 peaks at the fourth shape with opacity 0.235.
                            LungLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right6.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (12.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (4.0 / 7.0);
                            break;
                        case 33:
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (15.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                // Outflow mirrors the inflow values, with steps 35 and 36 both matching step 13.
                case 35:
                case 36:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // These values are identical to step 13 for every bucket.
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (14.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (4.5 / 7.0);
                            break;
                        case 33:
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.2 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (14.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (4.5 / 7.0);
                            break;
                        case 33:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (17.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.2 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 37:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 37 repeats step 12's values for each bucket.
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 33:
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.8 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (16.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.0 / 7.0);
                            break;
                        case 33:
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.8 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 38:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 38 repeats step 11's values.
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (17.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (5.5 / 7.0);
                            break;
                        case 33:
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.1 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.6 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right4.Visibility = Visibility.Visible;
                            // Written as 17 / 20.0 as at step 11; the result is the same 0.235.
                            LungRight.Opacity = 1 - deltaOpacity * (17 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (5.5 / 7.0);
                            break;
                        case 33:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.1 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.6 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 39:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 39 repeats step 10's values.
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 33:
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.8 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.0 / 7.0);
                            break;
                        case 33:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (18.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.4 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.8 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case 40:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 40 repeats step 9's values.
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.5 / 7.0);
                            break;
                        case 33:
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.7 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (19.5 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (6.9 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.5 / 7.0);
                            break;
                        case 33:
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.7 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (19.5 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (6.9 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }
                    break;
                case 41:
                    Breath7.Visibility = Visibility.Visible;
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Visible;
                    switch (useResistanceLeftPercent)
                    {
                        case 0:
                            // Step 41 repeats step 8, with every non-hidden bucket back at opacity
                            // 0.1 and scale 0.5.
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 33:
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            leftLungs.ScaleX = leftLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 100:
                            LungLeft.Visibility = Visibility.Hidden;
                            break;
                    }

                    switch (useResistanceRightPercent)
                    {
                        case 0:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 33:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 50:
                        case 67:
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = 1 - deltaOpacity * (20.0 / 20.0);
                            rightLungs.ScaleX = rightLungs.ScaleY = 1 - deltaScale * (7.0 / 7.0);
                            break;
                        case 100:
                            LungRight.Visibility = Visibility.Hidden;
                            break;
                    }
                    break;
                case 42:
                    // From step 42 the lungs and their air shapes are hidden again, and the airway
                    // walks down from Breath7.
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case 43:
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case 44:
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case 45:
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case 46:
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case 47:
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case 48:
                    // Step 48 leaves only the first airway segment and the outline.
                    Breath1.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides every outline and the first stomach shape; callers show the one they need
        /// afterwards.
        /// </summary>
        private void clearOutlines()
        {
            /* Clear the outlines.*/
            Outline.Visibility = Visibility.Hidden;
            // Every outline variant is hidden here, including all pneumothorax and stomach
            // outlines.
            Outline_PneumaLeft.Visibility = Visibility.Hidden;
            Outline_PneumaLeftOuter.Visibility = Visibility.Hidden;
            Outline_PneumaRight.Visibility = Visibility.Hidden;
            Outline_PneumaRightOuter.Visibility = Visibility.Hidden;
            OutlinePneuma.Visibility = Visibility.Hidden;
            OutlinePneuma_Outer.Visibility = Visibility.Hidden;
            OutlineStomach1.Visibility = Visibility.Hidden;
            OutlineStomach2.Visibility = Visibility.Hidden;
            OutlineStomach3.Visibility = Visibility.Hidden;
            OutlineStomach4.Visibility = Visibility.Hidden;
            OutlineStomach5.Visibility = Visibility.Hidden;
            // Stomach1 is hidden with the outlines because setOutline and the overvent variant
            // show it together with OutlineStomach1.
            Stomach1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides every animated shape and restores the shared lung transform that
        /// showResistanceSteps replaces.
        /// </summary>
        private void clearGraphics(AnimationType type)
        {
            // The resource is the single ScaleTransform that the normal, intubation and
            // pneumothorax variants animate.
            ScaleTransform lungs = (ScaleTransform)Resources["LungTransform"];

            // Putting the shared transform back undoes the per-lung transforms set by
            // showResistanceSteps.
            LungRight.RenderTransform = lungs;
            LungLeft.RenderTransform = lungs;
            // Every airway segment is hidden, so each step draws only what it sets visible.
            Breath1.Visibility = Visibility.Hidden;
            Breath2.Visibility = Visibility.Hidden;
            Breath3.Visibility = Visibility.Hidden;
            Breath4.Visibility = Visibility.Hidden;
            Breath5.Visibility = Visibility.Hidden;
            Breath6.Visibility = Visibility.Hidden;
            Breath7.Visibility = Visibility.Hidden;
            Breath8.Visibility = Visibility.Hidden;
            Breath9.Visibility = Visibility.Hidden;
            Breath10.Visibility = Visibility.Hidden;
            Breath11.Visibility = Visibility.Hidden;
            Breath12.Visibility = Visibility.Hidden;
            Breath13.Visibility = Visibility.Hidden;
            Breath14.Visibility = Visibility.Hidden;
            // Both lungs are hidden; each variant shows the ones it needs.
            LungLeft.Visibility = LungRight.Visibility = Visibility.Hidden;
            // The ten stomach airflow shapes drawn by setInflationFullGraphics are cleared at
            // every step and drawn again only while inflation is detected.
            BreathStomach1.Visibility = Visibility.Hidden;
            BreathStomach2.Visibility = Visibility.Hidden;
            BreathStomach3.Visibility = Visibility.Hidden;
            BreathStomach4.Visibility = Visibility.Hidden;
            BreathStomach5.Visibility = Visibility.Hidden;
            BreathStomach6.Visibility = Visibility.Hidden;
            BreathStomach7.Visibility = Visibility.Hidden;
            BreathStomach8.Visibility = Visibility.Hidden;
            BreathStomach9.Visibility = Visibility.Hidden;
            BreathStomach10.Visibility = Visibility.Hidden;
            // All seven stomach shapes are hidden, including Stomach7 from the resting distention
            // outline.
            Stomach1.Visibility = Visibility.Hidden;
            Stomach2.Visibility = Visibility.Hidden;
            Stomach3.Visibility = Visibility.Hidden;
            Stomach4.Visibility = Visibility.Hidden;
            Stomach5.Visibility = Visibility.Hidden;
            Stomach6.Visibility = Visibility.Hidden;
            Stomach7.Visibility = Visibility.Hidden;
            // The intubation airway segments replace the normal ones from step 8 to 14.
            Breath8_Intubation.Visibility = Visibility.Hidden;
            Breath9_Intubation.Visibility = Visibility.Hidden;
            Breath10_Intubation.Visibility = Visibility.Hidden;
            Breath11_Intubation.Visibility = Visibility.Hidden;
            Breath12_Intubation.Visibility = Visibility.Hidden;
            Breath13_Intubation.Visibility = Visibility.Hidden;
            Breath14_Intubation.Visibility = Visibility.Hidden;
            // Left pneumothorax airway segments and the compressed left lung.
            Breath8_PneumaLeft.Visibility = Visibility.Hidden;
            Breath9_PneumaLeft.Visibility = Visibility.Hidden;
            Breath10_PneumaLeft.Visibility = Visibility.Hidden;
            Breath11_PneumaLeft.Visibility = Visibility.Hidden;
            Breath12_PneumaLeft.Visibility = Visibility.Hidden;
            Breath13_PneumaLeft.Visibility = Visibility.Hidden;
            Breath14_PneumaLeft.Visibility = Visibility.Hidden;
            PneumoLeft.Visibility = Visibility.Hidden;
            // Right pneumothorax airway segments and the compressed right lung.
            Breath8_PneumaRight.Visibility = Visibility.Hidden;
            Breath9_PneumaRight.Visibility = Visibility.Hidden;
            Breath10_PneumaRight.Visibility = Visibility.Hidden;
            Breath11_PneumaRight.Visibility = Visibility.Hidden;
            Breath12_PneumaRight.Visibility = Visibility.Hidden;
            Breath13_PneumaRight.Visibility = Visibility.Hidden;
            Breath14_PneumaRight.Visibility = Visibility.Hidden;
            PneumoRight.Visibility = Visibility.Hidden;
            // Airway segments for the both-sides pneumothorax variant.
            Breath8_Pneuma.Visibility = Visibility.Hidden;
            Breath9_Pneuma.Visibility = Visibility.Hidden;
            Breath10_Pneuma.Visibility = Visibility.Hidden;
            Breath11_Pneuma.Visibility = Visibility.Hidden;
            Breath12_Pneuma.Visibility = Visibility.Hidden;
            Breath13_Pneuma.Visibility = Visibility.Hidden;
            Breath14_Pneuma.Visibility = Visibility.Hidden;
            // The fourteen overventilation airflow segments.
            Overvent1.Visibility = Visibility.Hidden;
            Overvent2.Visibility = Visibility.Hidden;
            Overvent3.Visibility = Visibility.Hidden;
            Overvent4.Visibility = Visibility.Hidden;
            Overvent5.Visibility = Visibility.Hidden;
            Overvent6.Visibility = Visibility.Hidden;
            Overvent7.Visibility = Visibility.Hidden;
            Overvent8.Visibility = Visibility.Hidden;
            Overvent9.Visibility = Visibility.Hidden;
            Overvent10.Visibility = Visibility.Hidden;
            Overvent11.Visibility = Visibility.Hidden;
            Overvent12.Visibility = Visibility.Hidden;
            Overvent13.Visibility = Visibility.Hidden;
            Overvent14.Visibility = Visibility.Hidden;
            // Per-lung air shapes used by the resistance variant.
            Left1.Visibility = Visibility.Hidden;
            Left2.Visibility = Visibility.Hidden;
            Left3.Visibility = Visibility.Hidden;
            Left4.Visibility = Visibility.Hidden;
            Left5.Visibility = Visibility.Hidden;
            Left6.Visibility = Visibility.Hidden;
            Left7.Visibility = Visibility.Hidden;
            Right1.Visibility = Visibility.Hidden;
            Right2.Visibility = Visibility.Hidden;
            Right3.Visibility = Visibility.Hidden;
            Right4.Visibility = Visibility.Hidden;
            Right5.Visibility = Visibility.Hidden;
            Right6.Visibility = Visibility.Hidden;
            Right7.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Draws the fully inflated stomach on top of the current step; called after every step
        /// while stomach inflation is detected.
        /// </summary>
        public void setInflationFullGraphics()
        {
            // All ten stomach airflow shapes are shown at once, with no stepping, for a fully
            // inflated look.
            BreathStomach10.Visibility = Visibility.Visible;
            BreathStomach9.Visibility = Visibility.Visible;
            BreathStomach8.Visibility = Visibility.Visible;
            BreathStomach7.Visibility = Visibility.Visible;
            BreathStomach6.Visibility = Visibility.Visible;
            BreathStomach5.Visibility = Visibility.Visible;
            BreathStomach4.Visibility = Visibility.Visible;
            BreathStomach3.Visibility = Visibility.Visible;
            BreathStomach2.Visibility = Visibility.Visible;
            BreathStomach1.Visibility = Visibility.Visible;

            // New brushes each time, so these shapes keep the start colour and are not affected by
            // the airway colour blending.
            BreathStomach10.Fill = new SolidColorBrush(startColorFill);
            BreathStomach9.Fill = new SolidColorBrush(startColorFill);
            BreathStomach8.Fill = new SolidColorBrush(startColorFill);
            BreathStomach7.Fill = new SolidColorBrush(startColorFill);
            BreathStomach6.Fill = new SolidColorBrush(startColorFill);
            BreathStomach5.Fill = new SolidColorBrush(startColorFill);
            BreathStomach4.Fill = new SolidColorBrush(startColorFill);
            BreathStomach3.Fill = new SolidColorBrush(startColorFill);
            BreathStomach2.Fill = new SolidColorBrush(startColorFill);
            BreathStomach1.Fill = new SolidColorBrush(startColorFill);

            // Every stomach outline is shown together, which is why this must run after the step
            // drawing has cleared and set its own outlines.
            OutlineStomach1.Visibility = Visibility.Visible;
            OutlineStomach2.Visibility = Visibility.Visible;
            OutlineStomach3.Visibility = Visibility.Visible;
            OutlineStomach4.Visibility = Visibility.Visible;
            OutlineStomach5.Visibility = Visibility.Visible;
            // All seven stomach shapes are shown on top of whatever the step drew.
            Stomach1.Visibility = Visibility.Visible;
            Stomach2.Visibility = Visibility.Visible;
            Stomach3.Visibility = Visibility.Visible;
            Stomach4.Visibility = Visibility.Visible;
            Stomach5.Visibility = Visibility.Visible;
            Stomach6.Visibility = Visibility.Visible;
            Stomach7.Visibility = Visibility.Visible;

        }

        /*
         *  Used in simulating the airway issue change.
         */
        public void SimulateUserChangeAirwayIssue(AirwayIssueArgs args)
        {
            // The args are raised as given, without reading shape opacities or snapping values to
            // the manikin's choices.
            AirwayIssueChange(args);
        }

        /// <summary>
        /// MinValue marks that the mouse is not over the nose area.
        /// </summary>
        private DateTime noseTimerStart = DateTime.MinValue;

        /// <summary>
        /// Starts the hover timer; NoseBox_MouseMove checks how long ago this was.
        /// </summary>
        private void NoseBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each fresh entry restarts the 5 second wait.
            noseTimerStart = DateTime.Now;
        }

        private void NoseBox_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resetting to MinValue stops a pending sneeze when the mouse leaves.
            noseTimerStart = DateTime.MinValue;
        }

        /// <summary>
        /// Checked on movement, so the mouse must stay over the nose and move after the 5 seconds.
        /// </summary>
        private void NoseBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Triggers only after the mouse has stayed over the nose area for more than 5 seconds
            // and then moves.
            if (noseTimerStart != DateTime.MinValue && (DateTime.Now - noseTimerStart) > new TimeSpan(0, 0, 5))
            {
                // The timer restarts below even when no subscriber is attached.
                if (SoundEvent != null)
                {
                    // Paths are built relative to the folder of the running assembly.
                    string basePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Looks for the sound sample next to the server application first, then in a
                    // build folder layout.
                    string path = System.IO.Path.Combine(System.IO.Path.Combine(basePath, "..\\ServerApplication"), "phsamples");
                    // The second folder is tried only when the first does not exist; its content
                    // is not checked before the switch.
                    if (!Directory.Exists(path))
                    {
                        path = System.IO.Path.Combine(basePath, "..\\..\\SimPlayServerBuild\\phsamples");
                    }
                    // The sound file name is fixed; only the folder changes.
                    string file = System.IO.Path.Combine(path, "sneeze.wav");
                    // Without the sound file nothing happens, and neither the sound nor the eye
                    // action runs.
                    if (File.Exists(file))
                    {
                        // Subscribers receive the full file path and decide how to play it.
                        SoundEvent(file);
                        // Runs only after the sound event has been raised, on a new service
                        // instance built here with a null argument.
                        new SimulatorService.EyeService(null).CloseEyesOnSneeze_EasterEgg();
                    }
                }
                // Restarting the timer means another 5 seconds of hovering are needed before the
                // next sneeze.
                noseTimerStart = DateTime.Now;
            }
        }
    }
}
