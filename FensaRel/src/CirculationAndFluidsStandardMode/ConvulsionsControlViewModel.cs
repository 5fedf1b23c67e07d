/*
 * Exposes the convulsion settings of a simulated manikin to the UI by wrapping a ConvulsionService
 * created in the constructor. Each selected or active property reads from and writes straight to
 * that service. The view model learns of changes, including its own writes, only through the
 * service's change events, which it turns into property notifications. UpdateGUIFromCapabilities
 * takes a manikin and rebuilds the choice lists, visibility flags and intensity range from the
 * service's static capability queries. It then asks the service to raise its events with the
 * current state. SetupParameters forwards initialization to the service.
 */
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using ElteNoPublic.Tools;
using FensaRel.Controls;
using SapsCommonResources;
using SimulatorApi;
using SimulatorService;
using SimulatorService.EventArgTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace FensaRel.CirculationAndFluidsStandardMode
{ 
    public class ConvulsionsControlViewModel : Base_VM
    {
        /// <summary>
        /// Assigned once in the constructor and used by every getter and setter below, while the
        /// capability lookups go through static ConvulsionService methods instead.
        /// </summary>
        private readonly ConvulsionService convulsionsService;

        #region Properties with notifications

        #region Seizure Intensity
        public bool IsSeizureIntensityVisible { get; private set; } = false;

        /// <summary>
        /// Defaults of 0 and 100 apply until UpdateSeizureIntensityOptions replaces them with the
        /// manikin's range.
        /// </summary>
        public int SeizureIntensityMinValue {get; private set;} = 0;

        public int SeizureIntensityMaxValue { get; private set; } = 100;

        public int SeizureIntensity 
        {
            // The getter reads the live value from the service. The setter raises no notification
            // itself, so the bound control refreshes only when the service fires
            // SeizureIntensityPercentChanged. The other forwarded properties work the same way.
            get => convulsionsService?.SeizureIntensityPercent ?? 0;
            set => convulsionsService?.SetSeizureIntensityPercent(value);
        }
        #endregion

        #region Convulsion Type
        public bool IsConvulsionVisible { get; private set; }

        /// <summary>
        /// Holds pairs of translated display text and enum value. The collection is rebuilt in
        /// place with Clear and Add, not reassigned, so bindings to this instance keep working.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, ConvulsionTypeEnum>> ConvulsionChoices { get; private set; } = new ObservableCollection<KeyValuePair<string, ConvulsionTypeEnum>>();

        public ConvulsionTypeEnum SelectedConvulsionType
        {
            get => convulsionsService?.ConvulsionType ?? default(ConvulsionTypeEnum);
            set => convulsionsService?.SetConvulsionType(value);
        }
        #endregion

        #region Torso Motion
        public bool IsTorsoMotionVisible { get; private set; }
        
        /// <summary>
        /// Holds torso motion percentages paired with translated labels, rebuilt in place like the
        /// other choice lists.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int >> TorsoMotionChoices { get; private set; } = new ObservableCollection<KeyValuePair<string, int >>();

        public int SelectedTorsoMotion
        {
            get => convulsionsService?.TorsoMotionPercent ?? 0;
            set => convulsionsService?.SetTorsoMotionPercent(value);
        }
        #endregion

        #region Muscle Tone
        public bool IsMuscleToneVisible { get; private set; }

        public ObservableCollection<KeyValuePair<string, MuscleToneTypeEnum>> MuscleToneChoices { get; private set; } = new ObservableCollection<KeyValuePair<string, MuscleToneTypeEnum>>();

        public MuscleToneTypeEnum SelectedMuscleTone
        {
            get => convulsionsService?.MuscleToneType ?? default(MuscleToneTypeEnum);
            set => convulsionsService?.SetMuscleToneType(value);
        }
        #endregion

        #region Limp Head
        public bool IsLimpHeadVisible { get; private set; }

        public bool IsLimpHeadActive
        {
            get => convulsionsService?.IsHeadLimpActive ?? false;
            set => convulsionsService?.SetIsHeadLimpActive(value);
        }
        #endregion

        #region Head Seizure
        public bool IsHeadSeizureVisible { get; private set; }

        public bool IsHeadSeizureActive
        {
            get => convulsionsService?.IsHeadSeizureActive ?? false;
            set => convulsionsService?.SetIsHeadSeizureActive(value);
        }
        #endregion

        #region Eye Seizure
        public bool IsEyeSeizureVisible { get; private set; }

        public bool IsEyeSeizureActive
        {
            get => convulsionsService?.IsEyeSeizureActive ?? false;
            set => convulsionsService?.SetIsEyeSeizureActive(value);
        }
        #endregion

        #endregion

        /// <summary>
        /// The parameters argument may be null and is handed unchanged to the service. Each handler
        /// ignores the value it receives and only re-notifies the matching property, whose getter
        /// then reads the service again.
        /// </summary>
        public ConvulsionsControlViewModel(ISimulatorParameters parameters = null)
        {
            convulsionsService = new ConvulsionService(parameters);

            convulsionsService.SeizureIntensityPercentChanged += value => NotifyPropertyChanged(nameof(SeizureIntensity));
            convulsionsService.ConvulsionTypeChanged += value => NotifyPropertyChanged(nameof(SelectedConvulsionType));
            convulsionsService.TorsoMotionPercentChanged += value => NotifyPropertyChanged(nameof(SelectedTorsoMotion));
            convulsionsService.MuscleToneTypeChanged += value => NotifyPropertyChanged(nameof(SelectedMuscleTone));
            convulsionsService.IsHeadLimpActiveChanged += value => NotifyPropertyChanged(nameof(IsLimpHeadActive));
            convulsionsService.IsHeadSeizureActiveChanged += value => NotifyPropertyChanged(nameof(IsHeadSeizureActive));
            convulsionsService.IsEyeSeizureActiveChanged += value => NotifyPropertyChanged(nameof(IsEyeSeizureActive));
        }

        public override void SetupParameters()
        {
            convulsionsService.Initialize();
        }

        /// <summary>
        /// Order matters here. Choice lists, intensity range and visibility flags are set first,
        /// and TriggerEventsWithInitialState runs last, so its notifications arrive after the
        /// controls have their choices. An exception is logged at Info level and skips every
        /// remaining step, leaving earlier updates in place.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            try
            {
                UpdateConvulsionTypeOptions(manikin);
                UpdateTorsoMotionOptions(manikin);
                UpdateMuscleToneOptions(manikin);
                UpdateSeizureIntensityOptions(manikin);

                // These three flags come straight from the static capability queries, with no list
                // to rebuild.
                IsLimpHeadVisible = ConvulsionService.GetIsLimpHeadAvailable(manikin);
                NotifyPropertyChanged(nameof(IsLimpHeadVisible));

                IsHeadSeizureVisible = ConvulsionService.GetIsHeadSeizureAvailable(manikin);
                NotifyPropertyChanged(nameof(IsHeadSeizureVisible));

                IsEyeSeizureVisible = ConvulsionService.GetIsEyeSeizureAvailable(manikin);
                NotifyPropertyChanged(nameof(IsEyeSeizureVisible));

                convulsionsService.TriggerEventsWithInitialState();
            }
            catch(Exception e)
            {
                Log.Info("Unable to update GUI from capabilities: " + e.Message);
            }
        }

        private void UpdateConvulsionTypeOptions(ManikinNameEnum manikin)
        {
            // The early return below fires only when the new list is non-empty, has the same count
            // and each of its values is already among the choices. Values are compared, not
            // titles. For example, choices {A,B} with supported {B,A} keep the list, while
            // supported {A,C} rebuilds it. An empty result always clears the list and hides the
            // control.
            var convulsionTypes = ConvulsionService.GetSupportedConvulsionTypes(manikin);

            // Only update choices if different
            if(convulsionTypes.Any() && convulsionTypes.Count() == ConvulsionChoices.Count && convulsionTypes.All(choice => ConvulsionChoices.Any(combo => combo.Value == choice.Value)))
                return;

            ConvulsionChoices.Clear();

            foreach(var type in convulsionTypes)
            {
                // The display text is the service's key translated under the convulsion type
                // response name.
                string translate = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.ConvulsionType), type.Key);
                ConvulsionChoices.Add(new KeyValuePair<string, ConvulsionTypeEnum>(translate, type.Value));
            }

            IsConvulsionVisible = convulsionTypes.Any();
            NotifyPropertyChanged(nameof(IsConvulsionVisible));

            // Re-notified so the current selection is read again against the new choice list.
            NotifyPropertyChanged(nameof(SelectedConvulsionType));
        }

        private void UpdateTorsoMotionOptions(ManikinNameEnum manikin)
        {
            var torsoMotions = ConvulsionService.GetSupportedTorsoMotionValues(manikin);

            // Only update choices if different
            if (torsoMotions.Any() && torsoMotions.Count() == TorsoMotionChoices.Count && torsoMotions.All(choice => TorsoMotionChoices.Any(combo => combo.Value == choice.Value)))
                return;
            
            TorsoMotionChoices.Clear();
            
            foreach(var choice in torsoMotions)
            {
                // Uses the mapping translator under the motion value name, unlike the two enum
                // lists, which use responseValueTranslate.
                string translate = Translator.responseMappingEnumTranslate(AllResponsesEnumToString(AllResponsesEnum.MotionValue), choice.Key);
                TorsoMotionChoices.Add(new KeyValuePair<string, int>(translate, choice.Value));
            }

            IsTorsoMotionVisible = torsoMotions.Any();
            NotifyPropertyChanged(nameof(IsTorsoMotionVisible));

            NotifyPropertyChanged(nameof(SelectedTorsoMotion));
        }

        private void UpdateMuscleToneOptions(ManikinNameEnum manikin)
        {
            // Follows the same skip-or-rebuild rule as the convulsion type list.
            var types = ConvulsionService.GetSupportedMuscleToneTypes(manikin);

            // Only update choices if different
            if(types.Any() && types.Count() == MuscleToneChoices.Count && types.All(choice => MuscleToneChoices.Any(combo => combo.Value == choice.Value)))
                return;

            MuscleToneChoices.Clear();

            foreach(var type in types)
            {
                string translate = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.MuscleToneType), type.Key);
                MuscleToneChoices.Add(new KeyValuePair<string, MuscleToneTypeEnum>(translate, type.Value));
            }

            IsMuscleToneVisible = types.Any();
            NotifyPropertyChanged(nameof(IsMuscleToneVisible));

            NotifyPropertyChanged(nameof(SelectedMuscleTone));
        }

        private void UpdateSeizureIntensityOptions(ManikinNameEnum manikin)
        {
            // Visibility is set independently of the range, so a hidden control still receives the
            // manikin's limits.
            IsSeizureIntensityVisible = ConvulsionService.GetIsSeizureIntensityAvailable(manikin);
            NotifyPropertyChanged(nameof(IsSeizureIntensityVisible));

            // Item1 is taken as the minimum and Item2 as the maximum, and each is notified
            // separately.
            var range = ConvulsionService.GetSeizureIntensityRange(manikin);
            SeizureIntensityMinValue = range.Item1;
            NotifyPropertyChanged(nameof(SeizureIntensityMinValue));

            SeizureIntensityMaxValue = range.Item2;
            NotifyPropertyChanged(nameof(SeizureIntensityMaxValue));
        }
    }
}
