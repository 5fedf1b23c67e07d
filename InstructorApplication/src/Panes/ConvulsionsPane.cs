/*
 * Hosts the convulsions control in a dock pane, forwards parameter setup, visibility changes and
 * capability updates to it, and greys it out while the session is paused. A static check against
 * the manikin capabilities model tells whether the current manikin offers any feature this pane
 * controls.
 */
using FensaRel.CirculationAndFluidsStandardMode;
using NetClientLib;
using ObsaVex;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace InstructorApplication.Panes
{
    /// <summary>
    /// Dockable pane with the convulsion and seizure controls (FensaRel's ConvulsionsControl).
    /// </summary>
    class ConvulsionsPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly ConvulsionsControl content;

        public object Content { get { return content; } }

        public ConvulsionsPane()
        {
            content = new ConvulsionsControl();
            ContentId = "Convulsions";
        }

        /// <summary>
        /// True when the current manikin supports a convulsion type or a muscle tone; the layouts hide the pane
        /// otherwise.
        /// </summary>
        public static bool HasSimulatorConvulsions()
        {
            // The manikin type is read once, so both capability checks use the same value.
            var simulatorType = SessionManager.get().ManikinType;
            // Either feature is enough, and the muscle-tone check runs only when the
            // convulsion-type check fails.
            return ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.ConvulsionType, simulatorType) ||
                   ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.MuscleToneType, simulatorType);
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        /// <summary>
        /// Runs only on a real visibility change, as PaneBase.IsVisible filters out repeated
        /// values.
        /// </summary>
        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void SetPaused(bool paused)
        {
            // Besides disabling input, the opacity drops to 30 % to mark the whole pane as paused;
            // SetPaused(false) restores both the input and full opacity.
            content.IsEnabled = !paused;
            content.Opacity = paused ? 0.30 : 1.0;
        }

        public void PrepareToClose()
        {
        }

        public void UpdateGUIFromCapabilities()
        {
            // The control is updated for the manikin of the current session, which is read from
            // SessionManager on each call.
            content.UpdateGUIFromCapabilities(SessionManager.get().ManikinType);
        }
    }
}
