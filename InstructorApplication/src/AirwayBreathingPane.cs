/*
 * Hosts the airway and breathing view in a pane and keeps it in step with the shared
 * AirwayStatusManager singleton in both directions. The constructor finds the view's manikin
 * drawing and slider panel by element name. It then subscribes to the manager's events, so changes
 * to airway issues, breath steps, resistance, presets and detections are copied onto those two
 * controls. Edits the user makes on the manikin flow the other way, into the manager's parameters.
 * The SimulateUser methods replay input through the same controls and handlers, and capability
 * updates re-apply the last preset received.
 */
using System;
using FensaRel;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using UnifiedLogLib;
using ObsaVex;
using Zalrevel.ScenarioFile;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SimulatorService;
using Zalrevel.ManikinCapabilitiesHelper;
using NetClientLib;

namespace InstructorApplication
{
	class AirwayBreathingPane : PaneBase, IParameterContainer, IOptionalFeatures , IPaneContent
	{
		/// <summary>
		/// The view shown by the pane; Content returns this instance, and the constructor finds the
		/// manikin and sliderControls elements inside it.
		/// </summary>
		FensaRel.AirwayBreathing airwayBreathing = new FensaRel.AirwayBreathing();
		FensaRel.AirwayManikin manikin;
		FensaRel.SlidersAndControls sliderControls;
		/// <summary>
		/// Pausing only records this flag for readers of Paused; nothing in this class disables the
		/// view when it is set.
		/// </summary>
		bool _paused = false;
		/// <summary>
		/// Raised with the same string each time the manikin raises its own SoundEvent.
		/// </summary>
		public event Action<String> SoundEvent;
		public bool Paused { get { return _paused; } set { _paused = value; } }

		public object Content { get { return airwayBreathing; } }

		public AirwayBreathingPane()
		{
			// The casts require the view to hold elements named manikin and sliderControls of
			// these types: a wrong type throws at the cast, and a missing name gives null, which
			// throws at the next member access.
			manikin = (FensaRel.AirwayManikin)(airwayBreathing.FindName("manikin"));
			manikin.IsInteractive = true;
			manikin.SoundEvent += new Action<String>(manikin_SoundEvent);
			sliderControls = (FensaRel.SlidersAndControls)(airwayBreathing.FindName("sliderControls"));

			// User edits on the manikin arrive at manikin_AirwayIssueChange, while the manager
			// subscriptions below carry state from the manager to the drawing.
			manikin.AirwayIssueChange += manikin_AirwayIssueChange;
			// No handler is removed in this class, not even in PrepareToClose, so the pane stays
			// subscribed to the singleton for as long as the manager holds these delegates.
			AirwayStatusManager.Instance.AirwayIssueChange += new AirwayStatusManager.AirwayIssueChangeHandler(Instance_AirwayIssueChange);
			AirwayStatusManager.Instance.BreathAnimationStepChange += new AirwayStatusManager.BreathAnimationStepChangeHandler(this.BreathAnimationStepChange);
			AirwayStatusManager.Instance.ResistanceComplianceChange += new AirwayStatusManager.ResistanceComplianceChangeHandler(Instance_ResistanceComplianceChange);
			AirwayStatusManager.Instance.presetChangedEvent += new AirwayStatusManager.presetChangedEventHandler(PresetChanged);
			AirwayStatusManager.Instance.tongueFallbackChangedEvent += new AirwayStatusManager.tongueFallbackChangedEventHandler(tongueFallbackChanged);
			AirwayStatusManager.Instance.StomachInflationDetectedChange += new AirwayStatusManager.StomachInflationDetectedChangeHandler(Instance_StomachInflationDetectedChange);
			AirwayStatusManager.Instance.RightStemIntubationDetectedChange += new AirwayStatusManager.RightStremIntubationDetectedChangeHandler(Instance_RightStemIntubationDetectedChange);
			AirwayStatusManager.Instance.BagMaskVentilationRunningChange += new AirwayStatusManager.BagMaskVentilationRunningChangeHandler(Instance_BagMaskVentilationChange);
			AirwayStatusManager.Instance.AirFlowBlockedChanged += new AirwayStatusManager.AirFlowBlockedChangeHandler(Instance_AirFlowBlockChange);
			// StomaChanged passes only the stoma value, with no sender, unlike the other manager
			// events.
			AirwayStatusManager.Instance.StomaChanged += Instance_StomaChange;
			ContentId = "AirwayBreathing";
		}

		void manikin_SoundEvent(string obj)
		{
			// Null when nothing subscribed; invoking it then would throw.
			if (SoundEvent != null)
			{
				SoundEvent(obj);
			}
		}

		public void ConnectionObtained(INetClient con)
		{
		}

		protected override void VisibilityChanged(bool isVisible)
		{
			// Visibility goes to the group shared by every container of AirwayStatusManager, with
			// this pane passed as the container.
			ParameterVisibilityGroupManager.Get<AirwayStatusManager>(AirwayStatusManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
		}

		public void SetupParameters()
		{
			// Parameter setup is done by the shared manager, not by the view.
			AirwayStatusManager.Instance.SetupParameters();
		}

		public void SetPaused(bool paused)
		{
			Paused = paused;
		}

		public void PrepareToClose()
		{
		}

		/// <summary>
		/// Remembers the last preset from the manager so UpdateGUIFromCapabilities can select it
		/// again; before any preset event it holds the enum's default value.
		/// </summary>
		protected AirwayStatusManager.AirwayPresetEnum lastAirwayPreset;
		private void PresetChanged(object sender, AirwayStatusManager.AirwayPresetEnum val)
		{
			lastAirwayPreset = val;
			// Both preset enumerations number the presets as the preset parameter does.
			sliderControls.selectAirwayPreset((AirwayService.AirwayPresetEnum)val);
		}

		private void tongueFallbackChanged(object sender, bool val)
		{
			// When the getter returns null the value is dropped; the getter is called a second
			// time for the assignment.
			if (sliderControls.getTongueFallbackCheckbox() != null) 
				sliderControls.getTongueFallbackCheckbox().IsChecked = val;
		}

		void Instance_RightStemIntubationDetectedChange(object sender, bool intub)
		{
            manikin.HasRightStemIntubation = intub;
		}

		void Instance_BagMaskVentilationChange(object sender, bool venting)
		{
			manikin.AssistedVentilations = venting;
		}

		void Instance_StomachInflationDetectedChange(object sender, bool infl)
		{
			manikin.HasStomachDistention = infl;
		}

		void Instance_ResistanceComplianceChange(object sender, ResistanceComplianceEventArgs args)
		{
			manikin.ResistanceLeftPercent = args.resistanceLeft;
			manikin.ResistanceRightPercent = args.resistanceRight;
		}

		void Instance_AirwayIssueChange(object handler, AirwayIssueEventArgs args)
		{	
			// A pneumothorax shows as visible only when it is TensionPneumothorax (as AirwayManikin draws it), but any value other than
			// Normal compresses the lung, so a non-tension pneumothorax compresses without showing.
			manikin.PneumoLeftVisible = args.pneumoLeft == Enumerations.PneumothoraxEnumToString(Enumerations.PneumothoraxEnum.TensionPneumothorax);
			manikin.PneumoRightVisible = args.pneumoRight == Enumerations.PneumothoraxEnumToString(Enumerations.PneumothoraxEnum.TensionPneumothorax);

			manikin.LeftLungCompressed = (args.pneumoLeft != Enumerations.PneumothoraxEnumToString(Enumerations.PneumothoraxEnum.Normal));
			manikin.RightLungCompressed = (args.pneumoRight != Enumerations.PneumothoraxEnumToString(Enumerations.PneumothoraxEnum.Normal));

			// Levels fall in three bands: above 75 full, above 25 up to 75 half, 25 or less
			// neither. E.g. laryngospasm 50 gives LarynxVisible false and LarynxHalfVisible true;
			// 80 gives only LarynxVisible.
			manikin.LarynxVisible = args.laryngospasm > 75;
			manikin.LarynxHalfVisible = args.laryngospasm > 25 && !(args.laryngospasm > 75);
			manikin.PharynxVisible = args.pharyngeal;
			manikin.TongueVisible = args.tongueEdema > 75;
			manikin.TongueHalfVisible = args.tongueEdema > 25 && !(args.tongueEdema > 75);
			// Stoma is banded the other way round: 25 or less shows the full stoma, values
			// strictly between 25 and 75 show half, and 75 or more show neither. E.g. 10 gives
			// full, 50 half, 75 none.
			manikin.StomaVisible = args.stoma <= 25;
			manikin.StomaHalfVisible = args.stoma > 25 && args.stoma < 75;
			manikin.CervicalVisible = args.cervical;
			manikin.TrismusVisible = args.trismus;
            manikin.FBAOVisible = args.fbao;
            manikin.AirFlowBlocked = args.airflowBlocked;
			sliderControls.clearPresetSelection();
		}

		/// <summary>
		/// Sets the same AirFlowBlocked flag as the full issue update, for changes that arrive on
		/// their own.
		/// </summary>
		void Instance_AirFlowBlockChange(object handler, bool args)
		{
			manikin.AirFlowBlocked = args;
		}

		/// <summary>
		/// Same stoma banding as Instance_AirwayIssueChange, applied when only the stoma value
		/// changes.
		/// </summary>
		void Instance_StomaChange(int val)
		{
			manikin.StomaVisible = val <= 25;
			manikin.StomaHalfVisible = val > 25 && val < 75;
		}
		/// <summary>
		/// Hands the args to the manikin control so it handles them as though the user had edited
		/// the drawing.
		/// </summary>
		public void SimulateUserChangeAirwayIssue(AirwayIssueArgs args)
		{
			manikin.SimulateUserChangeAirwayIssue(args);
		}
		public void SimulateUserChangeCheckboxes(bool exhaleCO2, bool tongueFallback)
		{
			sliderControls.SimulateUserChangeCheckboxes(exhaleCO2, tongueFallback);
		}
		/// <summary>
		/// This one only redraws the manikin through the manager's handler, with a null sender; it
		/// writes nothing to the manager.
		/// </summary>
		public void SimulateUserChangeResistance(ResistanceComplianceEventArgs args)
		{
			Instance_ResistanceComplianceChange(null, args);
		}
		public void SimulateUserChangedBreathing(int chestRiseIndex, int breathingPatternIndex, int enableStomach)
		{
			sliderControls.SimulateUserChangedBreathing(chestRiseIndex, breathingPatternIndex, enableStomach);
		}

		/// <summary>
		/// Copies each field of the user's edit into the matching manager parameter, in this order,
		/// then clears the slider panel's preset selection.
		/// </summary>
		void manikin_AirwayIssueChange(AirwayIssueArgs args)
		{
			AirwayStatusManager.Instance.PneumothoraxLeftParam = args.pneumoLeft;
			AirwayStatusManager.Instance.StomaParam = args.stoma;
			AirwayStatusManager.Instance.PneumothoraxRightParam = args.pneumoRight;
			AirwayStatusManager.Instance.LaryngospasmParam = args.laryngospasm;
			AirwayStatusManager.Instance.PharyngObstructParam = args.pharyngeal;
			AirwayStatusManager.Instance.TongueEdemaParam = args.tongueEdema;
			AirwayStatusManager.Instance.CervicalMotionParam = args.cervical;
			AirwayStatusManager.Instance.TrismusParam = args.trismus;
            AirwayStatusManager.Instance.FBAOParam = args.fbao;
            AirwayStatusManager.Instance.AirFlowBlockedParam = args.airflowBlocked;
			sliderControls.clearPresetSelection();
		}

		private void BreathAnimationStepChange(object handler, int currentStep)
		{
			manikin.CurrentStep = currentStep;
		}

		/// <summary>
		/// Pushes the session's manikin type to both controls, then re-selects lastAirwayPreset
		/// with a null sender so the slider panel shows the current preset after the update.
		/// </summary>
		public void UpdateGUIFromCapabilities()
		{
			ManikinNameEnum capabilities = SessionManager.get().ManikinType;
			sliderControls.UpdateGUIFromCapabilities(capabilities);
			manikin.UpdateGUIFromCapabilities(capabilities);

			PresetChanged(null, lastAirwayPreset);
		}

        /// <summary>
        /// Like UpdateGUIFromCapabilities but without re-applying the last preset.
        /// </summary>
        public void UpdateGUIDueToFeatureChange()
        {
            ManikinNameEnum capabilities = SessionManager.get().ManikinType;
            sliderControls.UpdateGUIDueToFeatureChange(capabilities);
            manikin.UpdateGUIDueToFeatureChange(capabilities);
        }
    }
}
