/*
 * Tests of the circulation and fluids manager and the CirculationService that drives it.
 * OneTimeSetUp fetches and initialises the service once and keeps it, with the manager singleton,
 * in static fields that every test shares. Mirror returns the server mirror parameter for a name
 * on the "CL" list; tests write to it to act as the server, or read it to see what was sent.
 * Handlers are added inside try and removed in finally, so no test leaves a subscription on the
 * shared manager or service.
 */
using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;
using SimulatorService;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The circulation/fluids parameter model and the services the newer panels reach it through.</summary>
    public class CirculationTests
    {
        private static Circulation_FluidsManager manager;
        private static CirculationService circulation;

        /// <summary>
        /// Callers cast the result to ParameterDocValue&lt;T&gt; or ParameterDocEvent to match the
        /// named parameter.
        /// </summary>
        private static ParameterDoc Mirror(string name)
        {
            return ParameterMaker.sGet().createServerMirrorParameter("CL", name, ParameterType.CLIENT_HELPER);
        }

        [OneTimeSetUp]
        public void SetUpModel()
        {
            circulation = SimulatorServiceFactory.Instance.GetService<CirculationService>();
            // The service is initialised before any test runs.
            circulation.Initialize();
            manager = Circulation_FluidsManager.Instance;
        }

        [Test]
        public void Pulses_ServerChangeRaisesThePulsesOfEverySite()
        {
            PulseEventArgs last = null;
            Circulation_FluidsManager.PulseChangeHandler handler = (s, args, adjusted) => last = args;
            manager.PulsesChangedFromServer += handler;
            try
            {
                ((ParameterDocValue<string>)Mirror("Zalrevel.Response.Pulses.LeftLeg")).paramValue = PulseEnumToString(PulseEnum.Weak);
            }
            finally
            {
                manager.PulsesChangedFromServer -= handler;
            }

            // The event reports every site, with the unchanged right leg equal to the manager's
            // current value.
            Assert.That(last.PulseLeftLeg, Is.EqualTo(PulseEnum.Weak));
            Assert.That(last.PulseRightLeg, Is.EqualTo(manager.PulseRightLeg));
        }

        [Test]
        public void ServicePulses_GoThroughTheModelAndComeBackAsTheServiceEvent()
        {
            PulseEventArgs last = null;
            SimulatorService.Events.EventListener<object, PulseEventArgs, PulseEventArgs> handler = (s, args, adjusted) => last = args;
            circulation.PulsesChanged += handler;
            try
            {
                // Of the twelve values only the eleventh is set, and the asserts below show that
                // it is the right hand; the nulls leave the other sites alone.
                circulation.SetPulseValues(null, null, null, null, null, null, null, null, null, null, PulseEnum.Absent, null);
            }
            finally
            {
                circulation.PulsesChanged -= handler;
            }

            // The value reaches the model, the mirror parameter as its string, and the service's
            // own event.
            Assert.That(manager.PulseRightHand, Is.EqualTo(PulseEnum.Absent));
            Assert.That(((ParameterDocValue<string>)Mirror("Zalrevel.Response.Pulses.RightHand")).paramValue, Is.EqualTo(PulseEnumToString(PulseEnum.Absent)));
            Assert.That(last.PulseRightHand, Is.EqualTo(PulseEnum.Absent));
        }

        [Test]
        public void BleedingPortType_OnlyTheVenousStringReadsVenous()
        {
            var type = (ParameterDocValue<string>)Mirror("Zalrevel.Response.Bleeding.LowerPortBleedingType");

            manager.LowerPortIsVenous = false;
            // False is written out as the arterial string.
            Assert.That(type.paramValue, Is.EqualTo(BleedingTypeEnumToString(BleedingTypeEnum.BLEEDING_TYPE_ARTERIAL)));
            type.paramValue = BleedingTypeEnumToString(BleedingTypeEnum.BLEEDING_TYPE_VENOUS);
            Assert.That(manager.LowerPortIsVenous, Is.True);
            type.paramValue = "something else";
            // Any string other than the venous one reads as not venous.
            Assert.That(manager.LowerPortIsVenous, Is.False);
        }

        [Test]
        public void BloodTankStartVolume_ResetsTheTankAndRaisesTheBleedingAtOnce()
        {
            // Counts how many times the resetBloodVolume event parameter fires.
            int resets = 0;
            BleedingEventArgs last = null;
            ((ParameterDocEvent)Mirror("resetBloodVolume")).AddEventListener((s, a) => resets++);
            Circulation_FluidsManager.BleedingChangeHandler handler = (s, args) => last = args;
            manager.BleedingChangedFromServer += handler;
            try
            {
                manager.BloodTankStartVolumeMl = 1500;
            }
            finally
            {
                manager.BleedingChangedFromServer -= handler;
            }

            // Both the reset and the bleeding event have happened by the time the setter returns,
            // with no wait, and the tank holds the 1500 ml start volume.
            Assert.That(resets, Is.EqualTo(1));
            Assert.That(last.FilledBloodInTankMl, Is.EqualTo(1500));
        }
    }
}
