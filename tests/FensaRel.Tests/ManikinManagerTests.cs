/*
 * Builds small scenario files in memory and checks ManikinManager's compatibility verdicts and
 * messages against them, plus which manikin names count as supported. Each scenario has one event
 * view holding one frame, and that frame's entry response sets the given response ids to the given
 * values.
 */
using System.Collections.Generic;
using FensaRel.ManikinUtils;
using NUnit.Framework;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.Tests
{
    // Scenario/manikin compatibility over the embedded default capabilities (DeliverInXContractions: SimMom only, 1..10).
    public class ManikinManagerTests
    {
        /// <summary>
        /// Takes ids and values flattened into one array: even indexes are ids and odd ones values,
        /// so Scenario(a, "1", b, "2") gives two responses, and the count must be even.
        /// </summary>
        static ScenarioFile Scenario(params string[] idValue)
        {
            var responses = new SingleValueResponsesType();
            for (int i = 0; i < idValue.Length; i += 2)
                responses.SingleValueResponseCol.Add(new SingleValueResponseType { Id = idValue[i], NewValue = idValue[i + 1] });
            var frames = new FramesType();
            // The frame's display name shows up as the patient-state header in messages, and the
            // view's display name as the phase header.
            frames.ExecutionElementCol.Add(new ExecutionElementType
            {
                DisplayName = new TranslatableStringType { PrimitiveValue = "Start" },
                EntryResponse = new EntryResponseType { Responses = new ResponsesType { SingleValueResponses = responses } },
            });
            var views = new EventViewsType();
            views.EventViewCol.Add(new EventViewType { DisplayName = new TranslatableStringType { PrimitiveValue = "Phase 1" }, Frames = frames });
            return new ScenarioFile { EventViews = views };
        }

        const string Deliver = "Zalrevel.Response.Pregnant.DeliverInXContractions";

        [Test]
        public void CompatibleScenarioGivesNoMessage()
        {
            string message;
            // A value of 5 lies inside 1..10 on SimMom, so the check passes and the message is the
            // empty string.
            Assert.IsTrue(new ManikinManager(Scenario(Deliver, "5")).CheckCompatibility(PlatformNameEnum.Unknown, ManikinNameEnum.SimMom, out message));
            Assert.AreEqual("", message);
        }

        [Test]
        public void MessagesAreGroupedUnderPhaseAndState()
        {
            var manager = new ManikinManager(Scenario(Deliver, "5", "Zalrevel.Response.Unknown.Thing", "1"));
            // SimMan3G lacks the deliver feature and the second id is unknown, so both problems
            // come back as one message, nested under the phase header and then the state header.
            List<string> messages = manager.CheckCurrentCompatibility(ManikinNameEnum.SimMan3G);
            Assert.AreEqual(1, messages.Count);
            Assert.AreEqual("Scenario:\n      ManikinConverter_HeaderPhase : Phase 1:\n"
                + "            ManikinConverter_HeaderPatientState : Start:\n"
                + "                  ManikinConverter_FormatFeatureNotSupported\n"
                + "                  ManikinConverter_FormatUnknownResponse", messages[0]);
        }

        [Test]
        public void ValueOutOfRangeIsIncompatible()
        {
            string message;
            // 20 is above the 1..10 range, so the check fails and the message ends with the
            // out-of-range entry.
            Assert.IsFalse(new ManikinManager(Scenario(Deliver, "20")).CheckCompatibility(PlatformNameEnum.Unknown, ManikinNameEnum.SimMom, out message));
            StringAssert.EndsWith("ManikinConverter_FormatValueOutOfRangeForFeature", message);
        }

        /// <summary>
        /// Only the plain SimMan3G name is accepted; the empty name, the suffixed name, an unknown
        /// name and AIRMAN are all refused.
        /// </summary>
        [TestCase("SimMan3G", true)]
        [TestCase("", false)]
        [TestCase("SimMan3G_DEPRECATED", false)]
        [TestCase("NoSuchManikin", false)]
        [TestCase("AIRMAN", false)]
        public void SupportedManikins(string name, bool supported)
        {
            Assert.AreEqual(supported, ManikinManager.IsSupportedManikin(name));
        }
    }
}
