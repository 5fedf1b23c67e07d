/*
 * Wraps a Circulation_Fluids control and copies its pulse, bleeding and secretion events field by
 * field into the shared Circulation_FluidsManager singleton. Capability checks against the
 * session's current manikin type decide which sections of the control are shown and which title
 * the pane carries. The SimulateUserChanged methods either run the same handlers with a null
 * sender or pass an index or flag to the control. SetupParameters prepares the manager before the
 * control.
 */
using FensaRel;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using System.Windows;
using System.Windows.Controls;
using Zalrevel.ManikinCapabilitiesHelper;
using ObsaVex;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Zalrevel.ScenarioFile;
using NetClientLib;

namespace InstructorApplication
{
	/// <summary>
	/// Full circulation pane with pulses, bleeding, secretions, urine and motion controls, all
	/// backed by Circulation_FluidsManager.
	/// </summary>
	class CirculationFluidsPane : PaneBase, IParameterContainer, IPaneContent
	{
		/// <summary>
		/// Created once in the constructor and never replaced, so the three event subscriptions
		/// stay attached to this one instance.
		/// </summary>
		FensaRel.Circulation_Fluids content;

		public object Content { get { return content; } }

		public CirculationFluidsPane()
		{
			content = new FensaRel.Circulation_Fluids();
			// Each control event is routed to a handler that writes into the manager; none of the
			// handlers reads the sender.
			content.PulsesChanged += new Circulation_Fluids.PulseChangeHandler(cfControl_PulsesChanged);
			content.BleedingChanged += new Circulation_Fluids.BleedingChangeHandler(cfControl_BleedingChanged);
			content.SecretionsChanged += new Circulation_Fluids.SecretionsChangeHandler(cfControl_SecretionsChanged);
			// This ContentId differs from CirculationBleedingPane's, so the two panes stay
			// distinct even though they share one manager.
			ContentId = "CirculationFluids";
		}

		public void ConnectionObtained(INetClient con)
		{
		}

		protected override void VisibilityChanged(bool isVisible)
		{
			// This shares its visibility group with CirculationBleedingPane, because both register
			// against the same manager instance.
			ParameterVisibilityGroupManager.Get<Circulation_FluidsManager>(Circulation_FluidsManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
		}

		public void SetupParameters()
		{
			// The manager is set up before the control's own parameters; CirculationBleedingPane
			// runs only the manager step.
			Circulation_FluidsManager.Instance.SetupParameters();
			content.SetupParameters();
		}

		/// <summary>
		/// This is the same field-for-field copy as in CirculationBleedingPane, so a change to the
		/// pulse set must be made in both panes.
		/// </summary>
		void cfControl_PulsesChanged(object sender, PulseEventArgs args)
		{
			Circulation_FluidsManager.Instance.PulseCentral = args.PulseCentral;
			Circulation_FluidsManager.Instance.PulseFemoral = args.PulseFemoral;
			Circulation_FluidsManager.Instance.PulseNeck = args.PulseNeck;
			Circulation_FluidsManager.Instance.PulseRightArm = args.PulseRightArm;
			Circulation_FluidsManager.Instance.PulseLeftArm = args.PulseLeftArm;
			Circulation_FluidsManager.Instance.PulseRightHand = args.PulseRightHand;
			Circulation_FluidsManager.Instance.PulseLeftHand = args.PulseLeftHand;
			Circulation_FluidsManager.Instance.PulseRightLeg = args.PulseRightLeg;
			Circulation_FluidsManager.Instance.PulseLeftLeg = args.PulseLeftLeg;
			Circulation_FluidsManager.Instance.PulseRightFoot = args.PulseRightFoot;
			Circulation_FluidsManager.Instance.PulseLeftFoot = args.PulseLeftFoot;
			Circulation_FluidsManager.Instance.PulseUmbilical = args.PulseUmbilical;
		}

		void cfControl_BleedingChanged(object sender, BleedingEventArgs args)
		{
			// Enable flags, values and venous flags are written as three separate pairs, each
			// covering the lower and upper ports.
			Circulation_FluidsManager.Instance.LowerPortBleedingEnable = args.LowerPortEnabled;
			Circulation_FluidsManager.Instance.UpperPortBleedingEnable = args.UpperPortEnabled;
			Circulation_FluidsManager.Instance.LowerPortBleedingValue = args.LowerPortValue;
			Circulation_FluidsManager.Instance.UpperPortBleedingValue = args.UpperPortValue;
			Circulation_FluidsManager.Instance.LowerPortIsVenous = args.LowerPortIsVenous;
			Circulation_FluidsManager.Instance.UpperPortIsVenous = args.UpperPortIsVenous;
		}

		/// <summary>
		/// Besides the six secretion toggles, this also carries the urine flow type.
		/// </summary>
		void cfControl_SecretionsChanged(object sender, SecretionsEventArgs args)
		{
			// Sweat is passed as an amount rather than an enabled flag.
			Circulation_FluidsManager.Instance.SecretionEyes = args.SecretionEyesEnabled;
			Circulation_FluidsManager.Instance.SecretionSweatAmount = args.SweatAmount;
			Circulation_FluidsManager.Instance.SecretionEars = args.SecretionEarsEnabled;
			Circulation_FluidsManager.Instance.SecretionNose = args.SecretionNoseEnabled;
			Circulation_FluidsManager.Instance.SecretionMouth = args.SecretionMouthEnabled;
			Circulation_FluidsManager.Instance.SecretionFroth = args.SecretionFrothEnabled;
			Circulation_FluidsManager.Instance.UrineFlowType = args.UrineFlowType;
		}

		public void SetPaused(bool paused)
		{
			// When paused, the whole control is disabled and drawn at 30% opacity, and both are
			// restored to full when resumed.
			content.IsEnabled = !paused;
			content.Opacity = paused ? 0.3 : 1;
		}

		public void PrepareToClose()
		{
		}

		/// <summary>
		/// Nothing is cached, so a later call after the session's manikin changes can give a
		/// different answer.
		/// </summary>
		private bool IsParameterSupported(AllResponsesEnum responseId)
		{
			return ManikinCapabilitiesModel.get().HasFeature(responseId, SessionManager.get().ManikinType);
		}

		public void UpdateGUIFromCapabilities()
		{
			
			// For example, a manikin that supports only Bleeding_Upper still gets the bleeding
			// section shown; it is collapsed only when neither port is supported.
			content.BleedingControlsVisibleState = IsParameterSupported(AllResponsesEnum.Bleeding_Lower) || IsParameterSupported(AllResponsesEnum.Bleeding_Upper) ? ControlVisibleState.Visible : ControlVisibleState.Collapsed;
			// The secretion section is shown if at least one of the seven secretion or urine
			// responses is supported, and collapsed only when none is.
			content.SecretionControlsVisibleState = (
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Eyes) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Sweating) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Ears) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Nose) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Mouth) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Bloody_Froth) ||
				IsParameterSupported(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.UrineFlow)) ? ControlVisibleState.Visible : ControlVisibleState.Collapsed; 
			// Fontanelles are gated by their single enable response alone.
			content.FontanellesControlsVisibleState = IsParameterSupported(AllResponsesEnum.FontanellesEnable) ? ControlVisibleState.Visible : ControlVisibleState.Collapsed;
			// Section visibility is set before the control's own capability update runs.
			content.UpdateGUIFromCapabilities(SessionManager.get().ManikinType);

			// Change Title for older SCA manikins
			if (!IsParameterSupported(AllResponsesEnum.Pulse_Radial_Left))
			{
				// When the left radial pulse is supported, the title is not touched here and keeps
				// whatever value it already had.
				this.Title = InstructorApplication.Properties.Resources.PaneName_CirculationMotion;
				// For example, a manikin with a carotid pulse but no left radial pulse keeps the
				// circulation-and-motion title, while one lacking all six checked pulses gets the
				// plain circulation title.
				if (!IsParameterSupported(AllResponsesEnum.Pulse_Abdominal) && !IsParameterSupported(AllResponsesEnum.Pulse_Brachial_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Carotid_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Dorsalis_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Femoral_Left))
				{
					this.Title = InstructorApplication.Properties.Resources.PaneName_Circulation;
				}
			}
		}
		public void SimulateUserChangedPulses(PulseEventArgs args)
		{
			// Passing null is possible because the handler ignores its sender.
			cfControl_PulsesChanged(null, args);
		}

		public void SimulateUserChangedBleeding(BleedingEventArgs args)
		{
			cfControl_BleedingChanged(null, args);
		}
		/// <summary>
		/// Along with the secretion toggles, this also writes the urine flow type to the manager.
		/// </summary>
		public void SimulateUserChangedSecretions(SecretionsEventArgs args)
		{
			cfControl_SecretionsChanged(null, args);
		}
		/// <summary>
		/// Convulsions, torso motion and muscle tone are passed to the control by index rather than
		/// written to the manager here.
		/// </summary>
		public void SimulateUserChangedConvulsions(int index)
		{
			content.SimulateUserChangedConvulsions(index);
		}
		public void SimulateUserChangedTorsoMotion(int index)
		{
			content.SimulateUserChangedTorsoMotion(index);
		}
		public void SimulateUserChangedMuscleTone(int index)
		{
			content.SimulateUserChangedMuscleTone(index);
		}
		/// <summary>
		/// Unlike pulses and bleeding, the fontanelle flag goes to the control, not to the manager.
		/// </summary>
		public void SimulateUserChangedFontanelle(bool arg)
		{
			content.SimulateUserChangedFontanelle(arg);
		}

	}
}
