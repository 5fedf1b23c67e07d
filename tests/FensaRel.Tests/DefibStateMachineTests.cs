/*
 * Tests of a generic StateMachine, keyed by state and trigger enums, and of the StateRepeater,
 * which is driven by explicit Tick times. Machine registers Off, Idle and Charging, each with one
 * allowed change, plus a global PowerOff change to Off; Charged is never registered. The tests
 * start the machine, fire triggers, and record the order in which the leave, enter and after
 * handlers run and which State each one sees.
 */
using System;
using System.Collections.Generic;
using FensaRel.ManualDefib;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The defibrillator's state machine and its tick-driven repeater.</summary>
    public class DefibStateMachineTests
    {
        public enum State { Off, Idle, Charging, Charged }
        public enum Trigger { PowerOn, Charge, Ready, PowerOff }

        private static StateMachine<State, Trigger> Machine()
        {
            var machine = new StateMachine<State, Trigger>();
            // Register returns the state's entry, whose AllowedChanges maps a trigger to a target
            // state.
            machine.Register(State.Off).AllowedChanges[Trigger.PowerOn] = State.Idle;
            machine.Register(State.Idle).AllowedChanges[Trigger.Charge] = State.Charging;
            machine.Register(State.Charging).AllowedChanges[Trigger.Ready] = State.Charged;
            // Global changes apply from any state but only when asked for.
            machine.AllowedGlobalChanges[Trigger.PowerOff] = State.Off;
            return machine;
        }

        [Test]
        public void Trigger_MovesAlongAllowedChangesAndRaisesHandlersInOrder()
        {
            var machine = Machine();
            var calls = new List<string>();
            machine.Get(State.Idle).OnLeaveState += (f, t, tr, d) => calls.Add("leave " + f);
            // The before-enter handler still sees Idle, while the enter handler sees Charging.
            machine.Get(State.Charging).BeforeEnterState += (f, t, tr, d) => calls.Add("before enter, state " + machine.State);
            machine.Get(State.Charging).OnEnterState += (f, t, tr, d) => calls.Add("enter, state " + machine.State);
            machine.AfterStateChange += (f, t, tr, d) => calls.Add("after " + tr);
            machine.Start(State.Idle);

            Assert.That(machine.TriggerStateChange(Trigger.Charge), Is.True);
            Assert.That(machine.State, Is.EqualTo(State.Charging));
            // Leave, then before-enter, then enter, then the machine-wide after handler.
            Assert.That(calls, Is.EqualTo(new[] { "leave Idle", "before enter, state Idle", "enter, state Charging", "after Charge" }));
        }

        [Test]
        public void Trigger_RefusedWhenStoppedUnmappedOrNotGlobal()
        {
            var machine = Machine();
            Assert.That(machine.TriggerStateChange(Trigger.PowerOn), Is.False, "not started");

            machine.Start(State.Off);
            Assert.That(machine.TriggerStateChange(Trigger.Charge), Is.False, "no mapping from Off");
            // PowerOff is global, so it is refused unless the third argument is true.
            Assert.That(machine.TriggerStateChange(Trigger.PowerOff), Is.False, "global triggers need the flag");
            machine.TriggerStateChange(Trigger.PowerOn);
            Assert.That(machine.TriggerStateChange(Trigger.PowerOff, null, true), Is.True);
            Assert.That(machine.State, Is.EqualTo(State.Off));

            machine.Stop();
            Assert.That(machine.TriggerStateChange(Trigger.PowerOn), Is.False, "stopped");
        }

        [Test]
        public void Trigger_ToAnUnregisteredStateThrowsBeforeAnyHandler()
        {
            var machine = Machine();
            // Points a trigger at a state value that was never registered.
            machine.Get(State.Charging).AllowedChanges[Trigger.PowerOn] = (State)99;
            bool left = false;
            machine.Get(State.Charging).BeforeLeaveState += (f, t, tr, d) => left = true;
            machine.Start(State.Charging);

            // The lookup fails before BeforeLeaveState runs, so the state stays Charging.
            Assert.Throws<KeyNotFoundException>(() => machine.TriggerStateChange(Trigger.PowerOn));
            Assert.That(left, Is.False);
            Assert.That(machine.State, Is.EqualTo(State.Charging));
            // Registering Off a second time throws.
            Assert.Throws<Exception>(() => machine.Register(State.Off));
        }

        [Test]
        public void Repeater_FiresOncePerTickWhenDueAndSchedulesFromNow()
        {
            var repeater = new StateRepeater();
            var fired = new List<object>();
            // Sets the current time to 1000, so the first firing falls due at 1250.
            repeater.Sync(1000);
            repeater.Start(250, d => fired.Add(d), "shock");

            // 1249 is one short of due.
            repeater.Tick(1249);
            Assert.That(fired, Is.Empty);
            // 2000 is four periods late but fires only once, and the next firing is due at 2250,
            // counted from 2000; so 2249 does not fire.
            repeater.Tick(2000);
            repeater.Tick(2249);
            Assert.That(fired.Count, Is.EqualTo(1));
            repeater.Tick(2250);
            Assert.That(fired, Is.EqualTo(new[] { "shock", "shock" }));

            repeater.Stop();
            // After Stop no further tick fires.
            repeater.Tick(5000);
            Assert.That(fired.Count, Is.EqualTo(2));
        }
    }
}
