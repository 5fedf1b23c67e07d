/*
 * Hosts the obstetrics view model in a pane and turns its setup window's commands into published
 * session events. The view model gets a new CTG library, the sound control, and a callback that
 * opens the ConfigStartOrEditViewModel window. Setup, closing, language and visibility calls are
 * passed on to the view model.
 */
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel;
using ObsaVex;
using NetClientLib;
using FensaRel.Obstetrics;
namespace InstructorApplication
{
    class ObstetricsViewPane : PaneBase, IParameterContainer, IPaneContent
    {
        private Obstetrics_VM content;

        public object Content { get { return content; } }

        public ObstetricsViewPane(ElteNo.ISoundControl soundControl)
        {
            // The confirm-installation button opens the delivery-module setup window, whose commands are
            // the program's session events of the same names.
            var configStartOrEdit = new ConfigStartOrEditViewModel(OnConfigCommand, soundControl);
            content = new Obstetrics_VM(new CtgLibraryViewModel(), soundControl, () => configStartOrEdit.ShowWindow());
            ContentId = "ObstetricsView";
        }

        /// <summary>
        /// EditBeforeStart is the one command whose event name differs, so it is mapped by hand;
        /// other commands are parsed by name and are dropped when TryParse finds no EventEnum
        /// member.
        /// </summary>
        static void OnConfigCommand(ConfigStartOrEditViewModel.CommandEnum command)
        {
            EventEnum ev;
            if (command == ConfigStartOrEditViewModel.CommandEnum.EditBeforeStart)
                Messenger.Publish(EventEnum.EditingBeforeStarting);
            else if (System.Enum.TryParse(command.ToString(), out ev))
                Messenger.Publish(ev);
        }

        public void ReloadEvents()
        {
        }

        private void vm_RequestClose()
        {
        }

        public void SetPaused(bool paused)
        {
            // Pausing disables the whole view model, unlike the CTG options pane, which disables
            // only its library.
            content.IsEnabled = !paused;
        }
        public void ConnectionObtained(INetClient con)
        {
        }

        protected override void VisibilityChanged(bool isVisible)
        {
            ParameterVisibilityGroupManager.Get<Obstetrics_VM>(content).parameterContainerVisibilityChanged(isVisible);
        }

        public void SetupParameters()
        {
            content.SetupParameters();
        }

        public void PrepareToClose()
        {
            content.PrepareToClose();
        }

        public void LanguageUpdated()
        {
            content.LanguageUpdated();
        }
        public void UpdateGUIFromCapabilities() 
        { ; }
    }
}
