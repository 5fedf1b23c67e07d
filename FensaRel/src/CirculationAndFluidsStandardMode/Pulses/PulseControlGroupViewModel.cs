/*
 * Combines several pulse view models that share one slider into a single level. The constructor
 * stores the pulses and derives both slider positions. After that, callers must call UpdateTarget
 * or UpdateValue whenever a member pulse's Target or Value changes, because nothing here listens
 * to the pulses. The aggregate is the strongest member level, and it is mirrored onto the slider
 * scale as 4 minus the enum's integer value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Zalrevel.ScenarioFileLib.Enumerations;
using System.Windows.Controls;
using Zalrevel.ManikinCapabilitiesHelper;

namespace FensaRel.CirculationAndFluidsStandardMode.Pulses
{
    public class PulseControlGroupViewModel : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        public PulseViewModel[] Pulses { get; private set; }
        public Viewbox ViewboxImage { get; }
        public string Title { get; private set; }

        #region Fields

        private int _target;
        private int _value;
        private PulseEnum _pulse;
        private int _maxValue;
        #endregion

        public int Target
        {
            get => _target; private set
            {
                _target = value;
                NotifyPropertyChanged("Target");
            }
        }

        public int Value
        {
            get => _value; private set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Combined current level in enum form, set by UpdateValue; the view's slider handler uses
        /// it as the fallback level.
        /// </summary>
        public PulseEnum Pulse
        {
            get => _pulse; set
            {
                _pulse = value;
                NotifyPropertyChanged("Pulse");
            }
        }

        public int MaxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                NotifyPropertyChanged("MaxValue");
            }
        }

        /// <summary>
        /// Quick test for whether this patient has this pulse
        /// </summary>
        public bool IsSupported
        {
            get
            {
                foreach (var pulse in Pulses)
                    if (pulse.IsSupported)
                        return true;
                return false;
            }
        }

        public PulseControlGroupViewModel(Viewbox viewboxImage, string title, params PulseViewModel[] pulses)
        {
            Title = title;
            ViewboxImage = viewboxImage;
            // Assigned before the two updates below, which read it. With no pulses given, both
            // aggregates fall to the zero value and both slider positions become 4.
            Pulses = pulses;
            UpdateTarget();
            UpdateValue();
        }

        public void UpdateTarget()
        {
            Target = ConvertFromPulseToSlider(calculatePulseSum(Pulses, limited: false));
        }

        public void UpdateValue()
        {
            Pulse = calculatePulseSum(Pulses, limited: true);
            Value = ConvertFromPulseToSlider(Pulse);
        }

        static int ConvertFromPulseToSlider(PulseEnum pulseValue)
        {
            // Maps enum integer p to slider position 4 - p, e.g. p = 1 gives 3 and p = 0 gives 4.
            return 3 - (int)pulseValue + 1;
        }

        public static PulseEnum ConvertFromSliderToPulse(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum manikin, int val, PulseEnum fallback, AllResponsesEnum pulse)
        {
            List<string> choices = ManikinCapabilitiesModel.get().GetChoices(pulse, manikin);
            // Same formula in reverse, e.g. slider 3 gives enum integer 1.
            PulseEnum intermediate = (PulseEnum)(4 - val);
            // The candidate is kept only if its enum name is in the manikin's choice list for this
            // response; otherwise, including when the list is null, fallback is returned.
            return choices != null && choices.Contains(intermediate.ToString())
                ? intermediate
                : fallback;
        }

        private static PulseEnum calculatePulseSum(PulseViewModel[] pulses, bool limited)
        {
            // A single pulse passes through unchanged, even when it is at the zero value.
            if (pulses.Length == 1)
                return limited
                    ? pulses[0].Value
                    : pulses[0].Target;
            int strongest = 0;
            foreach (PulseViewModel pulse in pulses)
            {
                // Any member at the zero value forces the whole group to zero, e.g. members 2 and
                // 3 give 3, but 0 and 3 give 0.
                if (limited && pulse.Value == default(PulseEnum) ||
                    !limited && pulse.Target == default(PulseEnum))
                    return default(PulseEnum);
                var value = (int)(limited ? pulse.Value : pulse.Target);
                if (value > strongest)
                    strongest = value;
            }
            return (PulseEnum)strongest;
        }
    }
}
