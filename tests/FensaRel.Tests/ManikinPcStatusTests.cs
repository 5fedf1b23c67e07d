/*
 * Drives the singleton status manager by setting mirrored link parameters or by calling its
 * connection methods directly, then reads the status shown on the connection, local PC and manikin
 * panes. The manager is set up once for the whole fixture, so the tests share its state, and each
 * test takes off any handler it adds.
 */
using FensaRel.Manikin_PC_Status;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using Status = FensaRel.Manikin_PC_Status.ConnectionStatus_ViewModel.ConnectionStatuses;

namespace FensaRel.Tests
{
    /// <summary>The status manager's connection rules, driven by the simulator's link parameters.</summary>
    public class ManikinPcStatusTests
    {
        /// <summary>
        /// Shared by every test in the fixture; OneTimeSetUp assigns it and calls SetupParameters
        /// before any test runs.
        /// </summary>
        static Manikin_PC_StatusManager manager;

        /// <summary>
        /// Gets the CL mirror parameter of that name cast to a bool value, so setting paramValue
        /// here stands in for a change from the simulator.
        /// </summary>
        static ParameterDocValue<bool> Mirror(string name)
        {
            return (ParameterDocValue<bool>)ParameterMaker.sGet().createServerMirrorParameter("CL", name, ParameterType.MIRRORED);
        }

        [OneTimeSetUp]
        public void SetUpManager()
        {
            manager = Manikin_PC_StatusManager.Instance;
            manager.SetupParameters();
        }

        // The session runs a virtual manikin until it connects to a real one: the link box is not shown then, so
        // its loss is only marked Broken, with no attention asked and no lost flag on the panes.
        [Test]
        public void LinkBox_FirstConnectionClearsAttention_ItsLossWithAVirtualManikinIsOnlyMarkedBroken()
        {
            var connection = manager.connectionStatus_ViewModel;
            NeedAttentionArgs last = null;
            int calls = 0;
            NeedAttentionHandler handler = (s, e) => { last = e; calls++; };
            connection.NeedAttention += handler;
            try
            {
                Mirror("MM linkboxConnected").paramValue = true;
                Assert.That(connection.ConnSimEngineLinkBox, Is.EqualTo(Status.Ok));
                Assert.That(last.ClearAttention, Is.True);

                // The counter is reset so that only calls caused by the loss are counted.
                calls = 0;
                Mirror("MM linkboxConnected").paramValue = false;
                Assert.That(connection.ConnSimEngineLinkBox, Is.EqualTo(Status.Broken));
                Assert.That(connection.ShowLinkBox, Is.False);
                Assert.That(calls, Is.EqualTo(0));
                Assert.That(manager.localPCStatus_ViewModel.ConnectionLostSimEngineLinkbox, Is.False);
            }
            finally
            {
                // Removed in finally so a failed assert does not leave the handler on the shared
                // singleton.
                connection.NeedAttention -= handler;
            }
        }

        [Test]
        public void SimEngine_LostIsBrokenOnEveryPane_AndReconnectedIsOk()
        {
            // Losing the sim engine marks it on all three panes; reconnecting turns it back to Ok
            // and clears the local PC flag.
            manager.SimEngineLostConnection();
            Assert.That(manager.connectionStatus_ViewModel.ConnPcSimEngine, Is.EqualTo(Status.Broken));
            Assert.That(manager.localPCStatus_ViewModel.ConnectionLostPcSimEngine, Is.True);
            Assert.That(manager.manikinStatus_ViewModel.ConnectionLostPcSimEngine, Is.True);

            manager.SimEngineReconnected();
            Assert.That(manager.connectionStatus_ViewModel.ConnPcSimEngine, Is.EqualTo(Status.Ok));
            Assert.That(manager.localPCStatus_ViewModel.ConnectionLostPcSimEngine, Is.False);
        }
    }
}
