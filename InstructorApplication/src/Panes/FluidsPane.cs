/*
 * Dock pane that hosts a FluidsControl and ties it to the current session's manikin capabilities.
 * The pane creates the control and passes parameter setup, pause state and capability updates on
 * to it. It also reports its visibility to the parameter group of the singleton
 * Circulation_FluidsManager. The secretion controls are shown only when the manikin type supports
 * at least one of seven fluid responses.
 */
using System.Collections.Generic;
using FensaRel;
using ObsaVex;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using NetClientLib;
using Xceed.Wpf.AvalonDock.Layout;

namespace InstructorApplication.Panes
{
    class FluidsPane : PaneBase, IParameterContainer, IOptionalFeatures
    {
        private FluidsControl content;

        public object Content { get => content; }

        public FluidsPane()
            : base()
        {
            content = new FluidsControl();
            ContentId = "Fluids";
            // FluidsControl passes its edits to the manager itself (through the simulator's SecretionService).
        }

        private void cfControl_SecretionsChanged(object sender, SecretionsEventArgs args)
        {
            Circulation_FluidsManager.Instance.SecretionEyes = args.SecretionEyesEnabled;
            Circulation_FluidsManager.Instance.SecretionEars = args.SecretionEarsEnabled;
            Circulation_FluidsManager.Instance.SecretionNose = args.SecretionNoseEnabled;
            Circulation_FluidsManager.Instance.SecretionMouth = args.SecretionMouthEnabled;
            Circulation_FluidsManager.Instance.SecretionFroth = args.SecretionFrothEnabled;
            Circulation_FluidsManager.Instance.UrineFlowType = args.UrineFlowType;
            Circulation_FluidsManager.Instance.SecretionSweatAmount = args.SweatAmount;
        }

        /// <summary>
        /// Checks the same seven responses as UpdateGUIFromCapabilities against the session's
        /// manikin type, returning true at the first supported one and false only when none is
        /// supported.
        /// </summary>
        public static bool HasSimulatorFluids()
        {
            var simulatorType = SessionManager.get().ManikinType;
            List<AllResponsesEnum> supportedResponses = new List<AllResponsesEnum>();
            supportedResponses.Add(AllResponsesEnum.EyesFluid);
            supportedResponses.Add(AllResponsesEnum.SweatPara);
            supportedResponses.Add(AllResponsesEnum.EarsFluid);
            supportedResponses.Add(AllResponsesEnum.NoseFluid);
            supportedResponses.Add(AllResponsesEnum.MouthFluid);
            supportedResponses.Add(AllResponsesEnum.FrothPara);
            supportedResponses.Add(AllResponsesEnum.SecretionsFlowPara);

            foreach (var response in supportedResponses)
            {
                if (ManikinCapabilitiesModel.get().HasFeature(response, simulatorType))
                {
                    return true;
                }
            }
            return false;
        }

        public void ConnectionObtained(INetClient con)
        {
        }
        protected override void VisibilityChanged(bool isVisible)
        {
            // Uses the shared-visibility call, passing this pane as the container, on the group
            // keyed by the fluids manager singleton rather than by the control.
            ObsaVex.ParameterVisibilityGroupManager.Get(Circulation_FluidsManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
            // When paused, input is disabled and the control is dimmed to 30% opacity; unpausing
            // restores full opacity.
            content.IsEnabled = !paused;
            content.Opacity = paused ? 0.30 : 1.0;
        }

        public void PrepareToClose()
        {

        }

        /// <summary>
        /// Evaluated against the manikin type of the current session each time it is called.
        /// </summary>
        private bool IsParameterSupported(AllResponsesEnum responseId)
        {
            return (ManikinCapabilitiesModel.get().HasFeature(responseId, SessionManager.get().ManikinType));
        }

        public void UpdateGUIDueToFeatureChange()
        {
            content.UpdateGUIDueToFeatureChange(SessionManager.get().ManikinType);
        }

        public void UpdateGUIFromCapabilities()
        {
            bool anySecretionFunctionSupported = IsParameterSupported(AllResponsesEnum.NoseFluid) ||
                                               IsParameterSupported(AllResponsesEnum.EyesFluid) ||
                                               IsParameterSupported(AllResponsesEnum.SweatPara) ||
                                               IsParameterSupported(AllResponsesEnum.EarsFluid) ||
                                               IsParameterSupported(AllResponsesEnum.MouthFluid) ||
                                               IsParameterSupported(AllResponsesEnum.FrothPara) ||
                                               IsParameterSupported(AllResponsesEnum.SecretionsFlowPara);
            // When none of the seven responses is supported, Collapsed removes the secretion
            // controls from the layout; the control then updates its own parts from the manikin
            // type.
            content.SecretionControlsVisibleState = anySecretionFunctionSupported ? ControlVisibleState.Enabled : ControlVisibleState.Collapsed;

            content.UpdateGUIFromCapabilities(SessionManager.get().ManikinType);
        }
    }
}
