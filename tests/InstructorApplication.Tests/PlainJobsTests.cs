/*
 * Checks several small instructor-application services: the simulator names sent to the event hub,
 * the voice-conference XML messages, and the disabled-plugin file in the local profile folder. It
 * also checks the hardware statistics collector, which is fed through server-mirror string
 * parameters. The statistics tests write a parameter value and read the parsed result, either from
 * the collector's changed event or from RequestStatistics.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstructorApplication.Libs;
using InstructorApplication.Misc;
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace InstructorApplication.Tests
{
    /// <summary>The IoT simulator names sent to the event hub.</summary>
    public class IoTSimulatorNameTests
    {
        [Test]
        public void NameHasSpacesForUnderscores()
        {
            // Underscores in the enum name become spaces, and a name without underscores comes
            // back unchanged.
            Assert.That(IoTSimulatorName.Get(IoTSimulator.Resusci_Anne_QCPR), Is.EqualTo("Resusci Anne QCPR"));
            Assert.That(IoTSimulatorName.Get(IoTSimulator.SimBaby), Is.EqualTo("SimBaby"));
        }
    }

    /// <summary>The voice-conference messages (&lt;Msg Id= Rev=&gt; XML).</summary>
    public class VcaMessageTests
    {
        [Test]
        public void SerializedMessagesParseBackOneByOne()
        {
            var first = new VcaMessage("Mute", "2");
            first.Parameters["Mic"] = "off";
            var second = new VcaMessage("Speak", "1");

            // Two serialized messages joined into one string parse back as two separate messages,
            // in their original order.
            List<VcaMessage> parsed = VcaMessage.Parse(first.Serialize() + second.Serialize());

            Assert.That(parsed.Select(m => m.Id), Is.EqualTo(new[] { "Mute", "Speak" }));
            Assert.That(parsed[0].Rev, Is.EqualTo("2"));
            Assert.That(parsed[0].Parameters["Mic"], Is.EqualTo("off"));
            Assert.That(parsed[1].Parameters, Is.Empty);
        }

        [Test]
        public void FreeTextValueParsesBack()
        {
            var message = new VcaMessage("Say", "1");
            message.Parameters["Text"] = "Fish & chips <hot>";

            // The ampersand and angle brackets survive the round trip, so Serialize escapes the
            // value and Parse restores it.
            Assert.That(VcaMessage.Parse(message.Serialize())[0].Parameters["Text"], Is.EqualTo("Fish & chips <hot>"));
        }

        [Test]
        public void OtherRootElementLeavesMessageEmpty()
        {
            // The one-string constructor parses XML. A root element other than a message leaves Id
            // null and Parameters empty, and no exception is thrown.
            var message = new VcaMessage("<Other Id=\"x\"/>");

            Assert.That(message.Id, Is.Null);
            Assert.That(message.Parameters, Is.Empty);
        }
    }

    /// <summary>The plugin configuration file (disabled plugins) in the local profile folder.</summary>
    public class PluginConfigurationTests
    {
        [Test]
        public void DisabledPluginsRoundTripThroughTheFile()
        {
            // The configuration is written to this file. The finally block deletes it so later
            // runs do not start from leftover disabled plugins.
            string file = Path.Combine(ObsaVex.FolderManager.Get().GetLocalProfileDirectory(), "LLEAPPluginConfiguration.xml");
            try
            {
                PluginConfiguration.Get().AddDisabledPlugin("Plugin_A");
                // Adding Plugin_A twice leaves one entry, and the entries keep the order in which
                // they were first added.
                PluginConfiguration.Get().AddDisabledPlugin("Plugin_A");
                PluginConfiguration.Get().AddDisabledPlugin("Plugin_B");
                Assert.That(PluginConfiguration.Get().DisabledPlugins, Is.EqualTo(new[] { "Plugin_A", "Plugin_B" }));

                PluginConfiguration.Get().RemoveDisabledPlugin("Plugin_A");
                Assert.That(PluginConfiguration.Get().DisabledPlugins, Is.EqualTo(new[] { "Plugin_B" }));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Hardware statistics as the simulator link delivers them: 3G XML on "SAPS_ManikinStatistics", link-box JSON on
    /// "MM manikinLifetimeData".
    /// </summary>
    public class HardwareStatisticsTests
    {
        /// <summary>
        /// Creates a server-mirror string parameter under the given name. Setting its paramValue
        /// delivers data the way the simulator link would.
        /// </summary>
        static ParameterDocValue<string> Server(string name)
        {
            return (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter("Test", name, ParameterType.String, SendBehavior.ReliableOrderedOnServerUpdates);
        }

        [Test]
        public void ThreeGXmlGivesValuesLimitsAndTexts()
        {
            var collector = new HardwareStatisticsCollector();
            HardwareStatistics received = null;
            collector.hardwareStatisticsChangedEvent += s => received = s;
            // ConnectionObtained runs before the value is written, so the collector is attached to
            // the client manager when the parameter changes.
            collector.ConnectionObtained(NetClientManager.sGet());

            Server("SAPS_ManikinStatistics").paramValue =
                "<Statistics>\n  <CompNum limit=\"500000\">1234</CompNum>\n  <OnTimePwr>60</OnTimePwr>\n  <Serial>AB12</Serial>\n</Statistics>";

            Assert.That(received, Is.Not.Null);
            Assert.That(received.ValueIntOrNull("CompNum"), Is.EqualTo(1234));
            // An attribute is read under element.attribute, so CompNum's limit attribute is
            // CompNum.limit. The RTF text shows the pair as 1234 (500000).
            Assert.That(received.ValueIntOrNull("CompNum.limit"), Is.EqualTo(500000));
            Assert.That(received.ValueIntOrNull("OnTimePwr"), Is.EqualTo(60));
            Assert.That(received.TextOrNull("Serial"), Is.EqualTo("AB12"));
            // An element missing from the XML gives null, not zero.
            Assert.That(received.ValueIntOrNull("VentNum"), Is.Null);
            Assert.That(received.Rtf, Does.Contain("1234 (500000)"));

            // The request markers the program writes are no data: the last values stay.
            received.Parse3GData("?");
            Assert.That(received.ValueIntOrNull("CompNum"), Is.EqualTo(1234));
        }

        [Test]
        public void LinkBoxJsonGivesLifetimeCounters()
        {
            var collector = new HardwareStatisticsCollector();
            collector.ConnectionObtained(NetClientManager.sGet());

            Server("MM manikinLifetimeData").paramValue =
                "{\"manikin_lifetime_data\":{\"lifetime_compression_counter\":10,\"lifetime_uptime_s\":3600,\"lifetime_training_session_time_s\":\"n/a\"}}";

            // The link-box JSON fields map to the 3G names: lifetime_compression_counter to
            // CompNum and lifetime_uptime_s to OnTimePwr. The text n/a for session time gives
            // null.
            HardwareStatistics stats = collector.RequestStatistics().Result;
            Assert.That(stats.ValueIntOrNull("CompNum"), Is.EqualTo(10));
            Assert.That(stats.ValueIntOrNull("OnTimePwr"), Is.EqualTo(3600));
            Assert.That(stats.ValueIntOrNull("LifetimeSessionTime"), Is.Null);
        }
    }
}
