/*
 * Holds one pulse site's target and current value, along with a setter that sends a new target and
 * a getter that reads this site's entry from pulse event args. Target and Value have private
 * setters, so they change only through the constructor, the two update methods and SendChange.
 */
using System;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Lleap.Ui.Base.Bases;
using SimulatorService.EventArgTypes;

namespace FensaRel.CirculationAndFluidsStandardMode.Pulses
{
    public class PulseViewModel : PropertyChangedBase
    {
        #region privates
        /// <summary>
        /// Both UpdateTargetFromArgs and UpdateValueFromArgs read through this one getter.
        /// </summary>
        private Func<PulseEventArgs, PulseEnum> _argGetter;
        private Action<PulseEnum> _setter;
        private AllResponsesEnum _valueResponse;
        private AllResponsesEnum _targetResponse;
        #endregion

        #region public properties
        public AllResponsesEnum ValueResponse => _valueResponse;
        public AllResponsesEnum TargetResponse => _targetResponse;
        /// <summary>
        /// Fixed at construction and never updated afterwards.
        /// </summary>
        public bool IsSupported => _isSupported;
        private bool _isSupported;

        private PulseEnum _value;
        public PulseEnum Value
        {
            get => _value;
            private set
            {
                _value = value;
                NotifyPropertyChanged();
            }
        }

        private PulseEnum _target;
        public PulseEnum Target
        {
            get => _target;
            private set
            {
                _target = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region ctors
        public PulseViewModel(bool isSupported, Action<PulseEnum> setter, PulseEnum initTarget, PulseEnum initValue, Func<PulseEventArgs, PulseEnum> argGetter, AllResponsesEnum targetResponse, AllResponsesEnum valueResponse)
        {
            _isSupported = isSupported;
            _argGetter = argGetter;
            _setter = setter;
            _targetResponse = targetResponse;
            _valueResponse = valueResponse;
            // Assigning through the properties raises change notifications even during
            // construction.
            Target = initTarget;
            Value = initValue;
        }
        #endregion


        public void UpdateTargetFromArgs(PulseEventArgs args)
        {
            Target = _argGetter(args);
        }

        public void UpdateValueFromArgs(PulseEventArgs args)
        {
            Value = _argGetter(args);
        }

        /// <summary>
        /// The setter is called first, so if it throws, Target keeps its old value; on success
        /// Target shows the sent value right away, without waiting for an event back.
        /// </summary>
        public void SendChange(PulseEnum value)
        {
            _setter(value);
            Target = value;
        }
    }
}
