/*
 * Builds the pulse slider groups from the manikin's capabilities and the circulation service, and
 * keeps two layouts of them. _groupedPulses holds six body-region groups; _unGroupedPulses holds
 * one single-pulse group for each supported pulse, sharing the same PulseViewModel objects.
 * PulseRulesEnabled chooses which list is exposed as Pulses. UpdateGUIFromCapabilities must run
 * before the per-group maximum is computed, because UpdateMaxValues reads the _capabilities and
 * _manikin it stores. Each group's MaxValue is 3, or 4 when a supported pulse in it offers Absent
 * as a choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Properties;
using Lleap.Ui.Base.Bases;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.EventArgTypes;

namespace FensaRel.CirculationAndFluidsStandardMode.Pulses
{
    public class PulseControlViewModel : PropertyChangedBase
    {
        #region privates
        /// <summary>
        /// Set by UpdateGUIFromCapabilities and read later by UpdateMaxValues; both are unset until
        /// the first update.
        /// </summary>
        private ManikinCapabilitiesModel _capabilities;
        private ManikinNameEnum _manikin;


        private bool _silencePulsesEnabled;
        private bool _pulseRulesEnabled;
        private bool _showPulseRules;
        private bool _showSilencePulses;

        /// <summary>
        /// Both lists start empty, so Pulses is empty until UpdateGUIFromCapabilities runs.
        /// </summary>
        private List<PulseControlGroupViewModel> _groupedPulses = new List<PulseControlGroupViewModel>();
        private List<PulseControlGroupViewModel> _unGroupedPulses = new List<PulseControlGroupViewModel>();

        #endregion

        #region public properties

        public bool SilencePulsesEnabled
        {
            get => _silencePulsesEnabled;
            set
            {
                _silencePulsesEnabled = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Switching mode swaps the whole list, refreshes each group's target and value, and then
        /// announces Pulses.
        /// </summary>
        public bool PulseRulesEnabled
        {
            get => _pulseRulesEnabled;
            set
            {
                _pulseRulesEnabled = value;
                NotifyPropertyChanged();

                Pulses = PulseRulesEnabled ? _groupedPulses : _unGroupedPulses;

                foreach (var pulse in Pulses)
                {
                    pulse.UpdateTarget();
                    pulse.UpdateValue();
                }

                // Pulses is an auto-property that raises no notification of its own, so the swap
                // has to be announced here.
                NotifyPropertyChanged(nameof(Pulses));
            }
        }

        public bool ShowPulseRules
        {
            get => _showPulseRules;
            set
            {
                _showPulseRules = value;
                NotifyPropertyChanged();
            }
        }

        public bool ShowSilencePulses
        {
            get => _showSilencePulses;
            set
            {
                _showSilencePulses = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Holds a reference to one of the two private lists, not a copy of it.
        /// </summary>
        public List<PulseControlGroupViewModel> Pulses { get; set; } = new List<PulseControlGroupViewModel>();


        #endregion


        public void UpdateGUIFromCapabilities(ManikinCapabilitiesModel capabilities, CirculationService circulation, ManikinNameEnum manikin, Func<string, object> resourcesFinder)
        {

            _capabilities = capabilities;
            _manikin = manikin;

            // These flags only decide whether each toggle is shown; they do not change
            // PulseRulesEnabled or SilencePulsesEnabled.
            ShowPulseRules = capabilities.HasFeature(AllResponsesEnum.PULSE_RULES_ENABLED, manikin);
            ShowSilencePulses = capabilities.HasFeature(AllResponsesEnum.SILENCE_PULSES_ENABLED, manikin);

            _groupedPulses = BuildPulseGroups(
                capabilities,
                circulation,
                manikin,
                resourcesFinder);

            // A new list on each call keeps repeated updates from piling up entries.
            _unGroupedPulses = new List<PulseControlGroupViewModel>();

            foreach (var pulseGroup in _groupedPulses)
            {
                foreach (var pulse in pulseGroup.Pulses)
                {
                    // Unsupported pulses get no single entry; a Right Foot group where only the
                    // foot pulse is supported yields one ungrouped entry.
                    if (pulse.IsSupported)
                    {
                        // Each entry gets its own copy of the group image, because a WPF element
                        // can have only one parent and the original is already used by the grouped
                        // layout. Its title is the translated name of the target response.
                        _unGroupedPulses.Add(new PulseControlGroupViewModel(CloneViewbox(pulseGroup.ViewboxImage), Translator.responseTranslate(pulse.TargetResponse.AllResponsesEnumToString()), pulse));
                    }
                }
            }

            UpdateMaxValues(_groupedPulses);
            UpdateMaxValues(_unGroupedPulses);

            // The list is chosen by the current PulseRulesEnabled value, which is false until set,
            // so the ungrouped list is shown first.
            Pulses = PulseRulesEnabled ? _groupedPulses : _unGroupedPulses;

            NotifyPropertyChanged(nameof(Pulses));
        }

        private void UpdateMaxValues(List<PulseControlGroupViewModel> groups)
        {
            foreach (var pulseGroup in groups)
            {
                // Starts at 3 for every group, including one with no supported pulses; the first
                // supported pulse whose choices include Absent raises it to 4, and break stops the
                // search.
                var maxValue = 3;
                foreach (var pulse in pulseGroup.Pulses)
                {
                    if (pulse.IsSupported)
                    {
                        // A null result counts as no Absent choice, so the group keeps 3.
                        var choices = _capabilities.GetChoices(
                            pulse.TargetResponse,
                            _manikin,
                            null);

                        // If "Absent" is in the responses
                        if (choices != null && choices.Contains(PulseEnum.ABSENT.ToString()))
                        {
                            maxValue = 4;
                            break;
                        }
                    }
                }
                pulseGroup.MaxValue = maxValue;
            }
        }

        /// <summary>
        /// Copies a Viewbox by writing it out as XAML and reading it back, which gives an
        /// independent element tree; a null original gives null.
        /// </summary>
        private static Viewbox CloneViewbox(Viewbox original)
        {
            if (original == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                XamlWriter.Save(original, stream);
                // Rewinding is needed because XamlWriter leaves the stream at its end, and reading
                // from there would find nothing.
                stream.Seek(0, SeekOrigin.Begin);

                return XamlReader.Load(stream) as Viewbox;
            }
        }

        /// <summary>
        /// Builds the six groups in a fixed order: right foot, right hand, torso, left hand, left
        /// foot, umbilical. Each image is looked up by resource key, and a result that is not a
        /// Viewbox becomes null. The circulation service's current target and adjusted values are
        /// read once here as starting values.
        /// </summary>
        private static List<PulseControlGroupViewModel> BuildPulseGroups(ManikinCapabilitiesModel capabilities, CirculationService circulation, ManikinNameEnum manikin, Func<string, object> resourcesFinder)
        {
            var pulseGroups = new List<PulseControlGroupViewModel>();

            // Group 1: Right Foot
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("RightFootImage") as Viewbox,
                                                           Resources.PulseSliderRightFootTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_RIGHT_FOOT, AllResponsesEnum.PULSE_VALUE_RIGHT_FOOT, circulation.SetPulseRightFoot, circulation.PulseRightFootEnum, circulation.PulseAdjustedRightFoot, args => args.PulseRightFoot),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_RIGHT_LEG, AllResponsesEnum.PULSE_VALUE_RIGHT_LEG, circulation.SetPulseRightLeg, circulation.PulseRightLegEnum, circulation.PulseAdjustedRightLeg, args => args.PulseRightLeg)));

            // Group 2: Right Hand
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("RightHandImage") as Viewbox,
                                                           Resources.PulseSliderRightHandTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_RIGHT_HAND, AllResponsesEnum.PULSE_VALUE_RIGHT_HAND, circulation.SetPulseRightHand, circulation.PulseRightHandEnum, circulation.PulseAdjustedRightHand, args => args.PulseRightHand),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_RIGHT_ARM, AllResponsesEnum.PULSE_VALUE_RIGHT_ARM, circulation.SetPulseRightArm, circulation.PulseRightArmEnum, circulation.PulseAdjustedRightArm, args => args.PulseRightArm)));

            // Group 3: Torso
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("TorsoImage") as Viewbox,
                                                           Resources.PulseSliderTorsoTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_NECK, AllResponsesEnum.PULSE_VALUE_NECK, circulation.SetPulseNeck, circulation.PulseNeckEnum, circulation.PulseAdjustedNeck, args => args.PulseNeck),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_CENTRAL, AllResponsesEnum.PULSE_VALUE_CENTRAL, circulation.SetPulseCentral, circulation.PulseCentralEnum, circulation.PulseAdjustedCentral, args => args.PulseCentral),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_FEMORAL, AllResponsesEnum.PULSE_VALUE_FEMORAL, circulation.SetPulseFemoral, circulation.PulseFemoralEnum, circulation.PulseAdjustedFemoral, args => args.PulseFemoral)));

            // Group 4: Left Hand
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("LeftHandImage") as Viewbox,
                                                           Resources.PulseSliderLeftHandTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_LEFT_ARM, AllResponsesEnum.PULSE_VALUE_LEFT_ARM, circulation.SetPulseLeftArm, circulation.PulseLeftArmEnum, circulation.PulseAdjustedLeftArm, args => args.PulseLeftArm),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_LEFT_HAND, AllResponsesEnum.PULSE_VALUE_LEFT_HAND, circulation.SetPulseLeftHand, circulation.PulseLeftHandEnum, circulation.PulseAdjustedLeftHand, args => args.PulseLeftHand)));

            // Group 5: Left Foot
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("LeftFootImage") as Viewbox,
                                                           Resources.PulseSliderLeftFootTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_LEFT_LEG, AllResponsesEnum.PULSE_VALUE_LEFT_LEG, circulation.SetPulseLeftLeg, circulation.PulseLeftLegEnum, circulation.PulseAdjustedLeftLeg, args => args.PulseLeftLeg),
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_LEFT_FOOT, AllResponsesEnum.PULSE_VALUE_LEFT_FOOT, circulation.SetPulseLeftFoot, circulation.PulseLeftFootEnum, circulation.PulseAdjustedLeftFoot, args => args.PulseLeftFoot)));

            // Group 6: Umbilical
            pulseGroups.Add(new PulseControlGroupViewModel(resourcesFinder.Invoke("UmbilicalImage") as Viewbox,
                                                           Resources.PulseSliderUmbilicalTitle,
                                                           CreatePulseViewModel(capabilities, manikin, AllResponsesEnum.PULSE_TARGET_UMBILICAL, AllResponsesEnum.PULSE_VALUE_UMBILICAL, circulation.SetPulseUmbilical, circulation.PulseUmbilicalEnum, circulation.PulseAdjustedUmbilical, args => args.PulseUmbilical)));

            // Groups are returned even when none of their pulses are supported; the supported
            // check applies only to the ungrouped list and to MaxValue.
            return pulseGroups;
        }

        /// <summary>
        /// Support depends only on the target response feature; the value response is stored but
        /// not checked here.
        /// </summary>
        private static PulseViewModel CreatePulseViewModel(ManikinCapabilitiesModel capabilities, ManikinNameEnum manikin, AllResponsesEnum targetResponse, AllResponsesEnum valueResponse, Action<PulseEnum> setter, PulseEnum initTarget, PulseEnum initValue, Func<PulseEventArgs, PulseEnum> argGetter)
        {
            return new PulseViewModel(capabilities.HasFeature(targetResponse, manikin),
                                      setter,
                                      initTarget,
                                      initValue,
                                      argGetter,
                                      targetResponse,
                                      valueResponse);
        }
    }
}
