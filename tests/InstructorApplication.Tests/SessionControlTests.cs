/*
 * Checks ReallyExitDialog, the question asked on exit, restart or a new session. The setup is a
 * connected link-box manikin whose shutdown was preselected last time through the application
 * settings. Each test sets a real manikin connection and the stored choices. Both live in shared
 * singletons and settings, so the teardown returns to a virtual manikin with empty settings.
 */
using InstructorApplication.Dialogs;
using InstructorApplication.Properties;
using Lleap.EventHub.Handler.Exceptions;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using NUnit.Framework;
using ManikinNameEnum = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum;

namespace InstructorApplication.Tests
{
    /// <summary>
    /// The exit question of session control (MainViewModel.ExitWithoutSavingLog, OnStartSession): the simulator of a
    /// connected link-box manikin may be shut down on exit, as chosen the last time; starting or restarting a session
    /// never shuts anything down.
    /// </summary>
    public class ReallyExitDialogTests
    {
        /// <summary>
        /// The dialog needs the event-hub handler singleton. Instance() throws
        /// ObjectNotProvidedException until an assembly has been given once, so the catch provides
        /// one on first use.
        /// </summary>
        [OneTimeSetUp]
        public void EventHubStartedAsByTheProgram()
        {
            try { LleapSimulationEventHubHandlerService.Instance(); }
            catch (ObjectNotProvidedException) { LleapSimulationEventHubHandlerService.Instance(typeof(ReallyExitDialog).Assembly); }
        }

        [SetUp]
        public void ConnectedToALinkBoxManikinWithShutdownChosenLastTime()
        {
            ObsaVex.SessionManager.get().ConnectingToVirtualManikin(false);
            ObsaVex.SessionManager.get().ManikinType = ManikinNameEnum.SimMan3G;
            Settings.Default.preselectShutdownWhenExiting = true;
            // The stored choices are XML listing the shutdown ids. SimulatorLinkbox is the option
            // the exit test expects to be offered and preselected.
            Settings.Default.preselectedShutdownChoices = "<Store><Shutdown>SimulatorLinkbox</Shutdown></Store>";
        }

        [TearDown]
        public void BackToVirtualAndDefaults()
        {
            ObsaVex.SessionManager.get().ConnectingToVirtualManikin(true);
            Settings.Default.preselectShutdownWhenExiting = false;
            Settings.Default.preselectedShutdownChoices = "";
        }

        /// <summary>
        /// Shows the dialog and returns the ids it would shut down. A null list means nothing is
        /// shut down.
        /// </summary>
        static System.Collections.Generic.List<string> ShownAndAnswered(ReallyExitDialog dialog)
        {
            dialog.Show();
            return dialog.IdsToShutDown();
        }

        [Test]
        public void ExitShutsDownTheSimulatorChosenLastTime()
        {
            using (ReallyExitDialog dialog = ReallyExitDialog.Create(null, true))
            {
                Assert.That(dialog.ShutdownOptions.ConvertAll(o => o.ID), Is.EqualTo(new[] { "SimulatorLinkbox" }));
                Assert.That(ShownAndAnswered(dialog), Is.EqualTo(new[] { "SimulatorLinkbox" }));
            }
        }

        [Test]
        public void RestartAsksButShutsNothingDown()
        {
            using (ReallyExitDialog dialog = ReallyExitDialog.Create(EventEnum.RestartSession, true))
            {
                Assert.That(dialog, Is.Not.Null);
                // A restart still creates the dialog, but once it is shown it returns no ids.
                Assert.That(ShownAndAnswered(dialog), Is.Null);
            }
        }

        [Test]
        public void NewSessionWithoutChangesAsksNothing()
        {
            // Create returns null for a new session with no changes, so there is no dialog to
            // show.
            Assert.That(ReallyExitDialog.Create(EventEnum.StartNewSession, false), Is.Null);
        }
    }
}
