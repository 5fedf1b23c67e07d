/*
 * Tests of the connection status view model with fake networks placed in WlanFactory.Networks, a
 * static list that the view model reads each time it polls. The tests wait for a poll to produce
 * the expected step, and TearDown clears the list so that no network is carried into the next
 * test.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ElteNoPublic.Wlan;
using FensaRel.Manikin_PC_Status;
using NUnit.Framework;

namespace FensaRel.Tests
{
    // The connection pane polls this PC's WLAN every 3 s and shows the signal in five steps.
    public class ConnectionStatusTests
    {
        /// <summary>
        /// Always connected, reporting Percent as its signal and two info lines.
        /// </summary>
        class Network : IWlanNetwork
        {
            public int Percent;
            public bool IsConnected => true;
            public int GetSignalStrength() => Percent;
            public IEnumerable<string> GetInfo() => new[] { "SSID: test", "Signal: " + Percent };
        }

        [TearDown]
        public void NoNetworks() => WlanFactory.Networks.Clear();

        /// <summary>
        /// Checks every 100 ms for up to 8 s, more than two 3-second polls, and returns without
        /// failing so the asserts that follow report a timeout.
        /// </summary>
        static void WaitForPoll(ConnectionStatus_ViewModel vm, int step)
        {
            var watch = Stopwatch.StartNew();
            while (vm.SignalStrengthStep != step && watch.ElapsedMilliseconds < 8000)
                Thread.Sleep(100);
        }

        [Test]
        public void SignalOfTheConnectedNetworkGivesItsStep()
        {
            // 60 percent maps to step 3 of the five.
            const int percent = 60, step = 3;
            WlanFactory.Networks.Add(new Network { Percent = percent });
            var vm = new ConnectionStatus_ViewModel();
            try
            {
                WaitForPoll(vm, step);
                Assert.AreEqual(step, vm.SignalStrengthStep);
                Assert.AreEqual(percent, vm.SignalStrengthPercent);
                Assert.IsTrue(vm.IsWifiConnected);
                // The tooltip joins the info lines with NewLine.
                Assert.AreEqual("SSID: test" + System.Environment.NewLine + "Signal: " + percent, vm.WifiSignalToolTip);
            }
            finally
            {
                // Disposes the view model even when an assert fails.
                vm.Dispose();
            }
        }

        [Test]
        public void NoConnectedNetworkShowsNoSignal()
        {
            var vm = new ConnectionStatus_ViewModel();
            try
            {
                // With no network the step reads int.MaxValue, which stands for no signal.
                WaitForPoll(vm, int.MaxValue);
                Assert.AreEqual(int.MaxValue, vm.SignalStrengthStep);
                Assert.IsFalse(vm.IsWifiConnected);
                Assert.AreEqual("N/A", vm.WifiSignalToolTip);
            }
            finally
            {
                vm.Dispose();
            }
        }
    }
}
