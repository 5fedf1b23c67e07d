/*
 * Wraps the events view model and its view in a dockable pane and forwards the pane calls to the
 * view model: pausing, the dynamic view, language changes, reloads, parameter setup and closing.
 * The view gets the view model as its DataContext, so each forwarded change reaches the view
 * through that one object.
 */
using FensaRel.EventViews;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Pane that shows the scenario's events (FensaRel's EventsView_View over its EventsView_VM).
    /// </summary>
    class EventsViewPane : PaneBase, IParameterContainer, IPaneContent
    {
        readonly EventsView_VM viewModel;
        readonly EventsView_View content;

        public object Content { get { return content; } }

        public EventsViewPane()
        {
            ContentId = "EventsView";
            viewModel = new EventsView_VM();
            // The docked flag is set on the view model before the view is created and bound to it.
            viewModel.IsDocked = true;
            content = new EventsView_View { DataContext = viewModel };
        }

        public void SetPaused(bool paused)
        {
            viewModel.IsPaused = paused;
        }

        public void SetDynamicEventView(bool isDynamicEventView)
        {
            viewModel.IsDynamicView = isDynamicEventView;
        }

        /// <summary>
        /// Does the same reload as SessionStarting, for callers that need the list read again
        /// outside a session start.
        /// </summary>
        public void ReloadEvents()
        {
            viewModel.ReloadEvents();
        }

        /// <summary>
        /// A new session brings the scenario's event list: it is read again.
        /// </summary>
        public void SessionStarting()
        {
            viewModel.ReloadEvents();
        }

        public void LanguageUpdated()
        {
            viewModel.LanguageUpdated();
        }

        public void ConnectionObtained(INetClient con)
        {
        }

        /// <summary>
        /// PaneBase.IsVisible calls this only when the value actually changes, so the view model's
        /// group hears each show and hide once.
        /// </summary>
        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get(viewModel).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            viewModel.SetupParameters();
        }

        /// <summary>
        /// Closing is handed to the view model, which is not disposed here.
        /// </summary>
        public void PrepareToClose()
        {
            viewModel.PrepareToClose();
        }

        public void UpdateGUIFromCapabilities()
        {
        }
    }
}
