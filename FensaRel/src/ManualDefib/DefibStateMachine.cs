/*
 * A generic state machine keyed by enum values for states and triggers. Each state is registered
 * once with `Register`, and the `StateMachineState` it returns is configured with its own
 * trigger-to-target map and enter and leave events. `AllowedGlobalChanges` maps triggers that
 * apply from any state. `Start` sets the current state and enables triggering.
 * `TriggerStateChange` looks up the target and raises the machine-level and state-level events in
 * a fixed order around the state update. `Stop` disables triggering without changing the current
 * state.
 */
using System;
using System.Collections.Generic;

namespace FensaRel.ManualDefib {
    public class StateMachine<STATE_ENUM, TRIGGER_ENUM> where STATE_ENUM : struct, IConvertible where TRIGGER_ENUM : struct, IConvertible
    {
        private readonly Dictionary<STATE_ENUM, StateMachineState> _states = new Dictionary<STATE_ENUM, StateMachineState>();
        private STATE_ENUM _state;
        /// <summary>
        /// Starts as true, so every trigger returns false until `Start` is called.
        /// </summary>
        private bool _stopped = true;

        public Dictionary<TRIGGER_ENUM, STATE_ENUM> AllowedGlobalChanges { get; set; } 
        public StateMachine()
        {
            AllowedGlobalChanges = new Dictionary<TRIGGER_ENUM, STATE_ENUM>();
            _states = new Dictionary<STATE_ENUM, StateMachineState>();
        }

        public STATE_ENUM State => _state;

        public event StateChangeDelegate BeforeStateChange;
        public event StateChangeDelegate AfterStateChange;

        public event Action Stopped;
        public event Action Started;

        public bool IsStopped => _stopped;

        public delegate void StateChangeDelegate(STATE_ENUM from, STATE_ENUM to, TRIGGER_ENUM trigger, dynamic triggerData);

        /// <summary>
        /// The start state is not checked here; if it was never registered, the next trigger
        /// throws.
        /// </summary>
        public void Start(STATE_ENUM startState)
        {
            _state = startState;
            _stopped = false;

            Started?.Invoke();
        }

        public void Stop()
        {
            _stopped = true;
            Stopped?.Invoke();
        }

        /// <summary>
        /// Returns false when stopped or when the trigger has no mapping. With `globalTrigger`,
        /// only `AllowedGlobalChanges` is consulted, but the current state must still be registered
        /// or this throws. An unregistered target makes `Get` throw before any event fires.
        /// </summary>
        public bool TriggerStateChange(TRIGGER_ENUM trigger, dynamic triggerData = null, bool globalTrigger = false)
        {
            if (_stopped)
                return false;
            StateMachineState startState = null;
            if (!_states.TryGetValue(State, out startState))
                throw new Exception("No state data found for enum value {" + State + "}");

            STATE_ENUM toState;

            if (globalTrigger)
            {
                if (!AllowedGlobalChanges.TryGetValue(trigger, out toState))
                    return false;
            }
            else
            {
                if (!startState.AllowedChanges.TryGetValue(trigger, out toState))
                    return false;
            }

            var endState = Get(toState);

            // Event order is: machine `BeforeStateChange`, old state's `BeforeLeaveState` and
            // `OnLeaveState`, new state's `BeforeEnterState`, then the `State` update, new state's
            // `OnEnterState`, and machine `AfterStateChange`. Handlers up to `BeforeEnterState`
            // still see the old `State`. A transition to the same state raises all of them on one
            // object.
            if (BeforeStateChange != null)
                BeforeStateChange(startState.StateEnum, toState, trigger, triggerData);

            startState.TriggerBeforeLeaveState(startState.StateEnum, toState, trigger, triggerData);
            startState.TriggerOnLeaveState(startState.StateEnum, toState, trigger, triggerData);
            endState.TriggerBeforeEnterState(startState.StateEnum, toState, trigger, triggerData);

            _state = toState;

            endState.TriggerOnEnterState(startState.StateEnum, toState, trigger, triggerData);

            if (AfterStateChange != null)
                AfterStateChange(startState.StateEnum, toState, trigger, triggerData);

            return true;
        }

        /// <summary>
        /// Throws on a duplicate state. The returned object is where `AllowedChanges` and the enter
        /// and leave handlers are set.
        /// </summary>
        public StateMachineState Register(STATE_ENUM state, dynamic data = null)
        {
            if (_states.ContainsKey(state))
                throw new Exception("State {" + state + "}  already added");

            var newState = new StateMachineState(state, data);
            _states[state] = newState;
            return newState;
        }

        public StateMachineState Get(STATE_ENUM state)
        {
            // An unregistered state throws `KeyNotFoundException`.
            return _states[state];
        }

        public class StateMachineState
        {
            public STATE_ENUM StateEnum;

            public StateMachineState(STATE_ENUM stateEnum, dynamic data = null)
            {
                Data = data;
                AllowedChanges = new Dictionary<TRIGGER_ENUM, STATE_ENUM>();
                StateEnum = stateEnum;
            }

            public dynamic Data { get; set; }

            public Dictionary<TRIGGER_ENUM, STATE_ENUM> AllowedChanges { get; set; }

            public event StateChangeDelegate BeforeEnterState;
            public event StateChangeDelegate OnEnterState;

            public event StateChangeDelegate BeforeLeaveState;
            public event StateChangeDelegate OnLeaveState;

            public void TriggerBeforeLeaveState(STATE_ENUM from, STATE_ENUM to, TRIGGER_ENUM trigger, dynamic triggerData)
            {
                if (BeforeLeaveState != null)
                    BeforeLeaveState(from, to, trigger, triggerData);
            }

            public void TriggerOnLeaveState(STATE_ENUM from, STATE_ENUM to, TRIGGER_ENUM trigger, dynamic triggerData)
            {
                if (OnLeaveState != null)
                    OnLeaveState(from, to, trigger, triggerData);
            }

            public void TriggerBeforeEnterState(STATE_ENUM from, STATE_ENUM to, TRIGGER_ENUM trigger, dynamic triggerData)
            {
                if (BeforeEnterState != null)
                    BeforeEnterState(from, to, trigger, triggerData);
            }

            public void TriggerOnEnterState(STATE_ENUM from, STATE_ENUM to, TRIGGER_ENUM trigger, dynamic triggerData)
            {
                if (OnEnterState != null)
                    OnEnterState(from, to, trigger, triggerData);
            }
        }
    }
}
