/*
 * Shows the circulation and bleeding view and copies its pulse and bleeding edits into the shared
 * Circulation_FluidsManager singleton. The constructor subscribes to the view's PulsesChanged and
 * BleedingChanged events, and the handlers assign each field of the event args to the matching
 * manager property. Capability updates hide the bleeding and fontanelle controls the manikin type
 * lacks and pick the pane title from the pulse features present.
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
    class CirculationBleedingPane : PaneBase, IParameterContainer, IPaneContent
	{
		FensaRel.Circulation_Bleeding content;

		public object Content { get { return content; } }

		public CirculationBleedingPane()
		{
			content = new FensaRel.Circulation_Bleeding();
			content.PulsesChanged += new Circulation_Fluids.PulseChangeHandler(cfControl_PulsesChanged);
			content.BleedingChanged += new Circulation_Fluids.BleedingChangeHandler(cfControl_BleedingChanged);
			ContentId = "CirculationBleeding";
		}

		public void ConnectionObtained(INetClient con)
		{
		}

		protected override void VisibilityChanged(bool isVisible)
		{
			ParameterVisibilityGroupManager.Get<Circulation_FluidsManager>(Circulation_FluidsManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
		}

		public void SetupParameters()
		{
			Circulation_FluidsManager.Instance.SetupParameters();
		}

		/// <summary>
		/// Writes all twelve pulse fields on every change, not only the one that changed.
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

		/// <summary>
		/// Enable flags, values and venous flags for both ports are written together each time.
		/// </summary>
		void cfControl_BleedingChanged(object sender, BleedingEventArgs args)
		{
			Circulation_FluidsManager.Instance.LowerPortBleedingEnable = args.LowerPortEnabled;
			Circulation_FluidsManager.Instance.UpperPortBleedingEnable = args.UpperPortEnabled;
			Circulation_FluidsManager.Instance.LowerPortBleedingValue = args.LowerPortValue;
			Circulation_FluidsManager.Instance.UpperPortBleedingValue = args.UpperPortValue;
			Circulation_FluidsManager.Instance.LowerPortIsVenous = args.LowerPortIsVenous;
			Circulation_FluidsManager.Instance.UpperPortIsVenous = args.UpperPortIsVenous;
		}


		public void SetPaused(bool paused)
		{
			// Paused disables input and fades the view to 30% opacity; unpausing restores full
			// opacity.
			content.IsEnabled = !paused;
			content.Opacity = paused ? 0.3 : 1;
		}

		public void PrepareToClose()
		{
		}

		/// <summary>
		/// Asks the capabilities model whether the session's current manikin type has the given
		/// feature.
		/// </summary>
		private bool IsParameterSupported(AllResponsesEnum responseId)
		{
			return ManikinCapabilitiesModel.get().HasFeature(responseId, SessionManager.get().ManikinType);
		}

		public void UpdateGUIFromCapabilities()
		{
			// Bleeding controls show if either port is supported; e.g. a manikin with only the
			// lower port still shows them.
			content.BleedingControlsVisibleState = IsParameterSupported(AllResponsesEnum.Bleeding_Lower) || IsParameterSupported(AllResponsesEnum.Bleeding_Upper) ? ControlVisibleState.Visible : ControlVisibleState.Collapsed;
			content.FontanellesControlsVisibleState = IsParameterSupported(AllResponsesEnum.FontanellesEnable) ? ControlVisibleState.Visible : ControlVisibleState.Collapsed;
			
			content.UpdateGUIFromCapabilities(SessionManager.get().ManikinType);

			// Change Title for older SCA manikins
			if (!IsParameterSupported(AllResponsesEnum.Pulse_Radial_Left))
			{
				// With a left radial pulse the title stays as it is; without it the title becomes
				// CirculationMotion, and if the abdominal, left brachial, left carotid, left
				// dorsalis and left femoral pulses are all missing too, plain Circulation.
				this.Title = InstructorApplication.Properties.Resources.PaneName_CirculationMotion;
				if (!IsParameterSupported(AllResponsesEnum.Pulse_Abdominal) && !IsParameterSupported(AllResponsesEnum.Pulse_Brachial_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Carotid_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Dorsalis_Left) && !IsParameterSupported(AllResponsesEnum.Pulse_Femoral_Left))
				{
					this.Title = InstructorApplication.Properties.Resources.PaneName_Circulation;
				}
			}
		}
		/// <summary>
		/// The pulse and bleeding simulations skip the view and call the handlers with a null
		/// sender, writing straight to the manager; the fontanelle one goes through the view.
		/// </summary>
		public void SimulateUserChangedPulses(PulseEventArgs args)
		{
			cfControl_PulsesChanged(null, args);
		}

		public void SimulateUserChangedBleeding(BleedingEventArgs args)
		{
			cfControl_BleedingChanged(null, args);
		}
		public void SimulateUserChangedFontanelle(bool arg)
		{
			content.SimulateUserChangedFontanelle(arg);
		}

	}
}
