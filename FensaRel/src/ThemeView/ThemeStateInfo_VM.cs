/*
 * Holds two kinds of view model for the theme view. ThemeStateInfo_VM carries a state's name,
 * selection flags and transition settings, the latter filled from an ExtendedStateInfo by
 * UpdateFromExtendedInfo. FrameItemInfo_VM carries a name/value row whose color comes from parsing
 * a response key string and mapping it through GetResponseColor. Setting IsActive on a state also
 * marks it selected.
 */
using System;
using System.Windows.Media;
using Lleap.Ui.Base.Bases.ViewModels;
using NetRpcLib;
using UserControlsWPF.ViewModels;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.ThemeView
{
    /// <summary>
    /// The auto-properties here raise no change notification themselves; UpdateFromExtendedInfo
    /// raises notifications for the ones it changes.
    /// </summary>
    public class ThemeStateInfo_VM : Base_VM
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Id { get; set; }

        public string TransitionTime { get; set; }
        public TrendCurveEnum TransitionType { get; set; }

        public int DefaultNrShocks { get; set; }
        public int DefaultShockThreshold { get; set; }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                NotifyPropertyChanged(() => IsActive);
                // Runs for both true and false, so deactivating a state leaves it selected.
                IsSelected = true; // Activate selected line also
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(() => IsSelected);
                // IsNotSelected is computed from the same field, so it must be announced whenever
                // IsSelected changes or bindings to it go stale.
                NotifyPropertyChanged(() => IsNotSelected);
            }
        }

        public bool IsNotSelected => !_isSelected;

        public bool HasDescription
        {
            // Computed on read and never announced, so bindings see a new Description's effect
            // only when they re-read this property.
            get => !string.IsNullOrEmpty(Description);
        }

        private bool _allOthersSetToDefault;

        public bool AllOthersSetToDefault
        {
            get => _allOthersSetToDefault;
            set
            {
                _allOthersSetToDefault = value;
                NotifyPropertyChanged(() => AllOthersSetToDefault);
            }
        }

        public void UpdateFromExtendedInfo(ExtendedStateInfo esi)
        {
            // The incoming value is treated as seconds; 75 becomes 1 minute 15 seconds and formats
            // as "1:15". The m\:ss format shows only the minutes component, so 3675 seconds also
            // prints "1:15".
            TimeSpan transitionTimeSpan = new TimeSpan(0,0,0, esi.transitionTime, 0);
            TransitionTime = transitionTimeSpan.ToString("m\\:ss");

            // Linear is kept when the string is empty or when parsing throws, because the catch
            // block leaves the default in place.
            TransitionType = TrendCurveEnum.Linear;
            if (!string.IsNullOrEmpty(esi.transitionTypeEnum))
            {
                try
                {
                    TransitionType = Zalrevel.ScenarioFileLib.Enumerations.TrendCurveEnumFromString(esi.transitionTypeEnum);
                }
                catch
                {
                    // NOOP
                }
            }

            DefaultNrShocks = esi.defaultNrShocksToEnterState;
            DefaultShockThreshold = esi.defaultShockThreshold;

            // These properties have plain setters, so their changes are announced here by hand.
            NotifyPropertyChanged(() => TransitionTime);
            NotifyPropertyChanged(() => DefaultNrShocks);
            NotifyPropertyChanged(() => DefaultShockThreshold);

            // Set through the property so its own setter raises the notification.
            AllOthersSetToDefault = esi.setAllOtherParamsToDefault;
        }
    }

    public class FrameItemInfo_VM : Base_VM
    {
        public FrameItemInfo_VM()
        {

        }

        /// <summary>
        /// The color is white unless colorKey parses to a known response; IsFullRow is applied only
        /// when a colorKey is given, so fullRow is ignored without one.
        /// </summary>
        public FrameItemInfo_VM(string aName, string aValue, bool hasDelay, bool hasTransition, string colorKey = null, bool fullRow = false)
        {
            HasDelay = hasDelay;
            HasTransition = hasTransition;
            Name = aName;
            Value = aValue;
            ItemColor = Brushes.White;
            if (colorKey != null)
            {
                IsFullRow = fullRow;
                try
                {
                    var enumKey = AllResponsesEnumFromString(colorKey);
                    ItemColor = GetResponseColor(enumKey);
                }
                catch
                {
                    // NOOP
                }
            }
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public Brush ItemColor { get; set; }
        public bool IsFullRow { get; set; }
        /// <summary>
        /// Name "Rate" with Value "12" gives "Rate: 12"; with a null or empty Value it gives just
        /// "Rate".
        /// </summary>
        public string DisplayText => Name + (string.IsNullOrEmpty(Value) ? "" : ": " + Value);

        public bool HasDelay { get; set; }

        public bool HasTransition { get; set; }

        /// <summary>
        /// Maps each response family to one color, returning white for any value not listed. The
        /// RGB cases create a new SolidColorBrush on each call, while the named cases return the
        /// shared Brushes instances.
        /// </summary>
        public static Brush GetResponseColor(AllResponsesEnum enumKey)
        {
            switch (enumKey)
            {
                case AllResponsesEnum.BreathingOff:
                case AllResponsesEnum.BreathingOn:
                case AllResponsesEnum.TransitionBreathing:
                    return new SolidColorBrush(Color.FromRgb(60, 255, 60));

                case AllResponsesEnum.BreathingRate:
                case AllResponsesEnum.BreathingNormal:
                case AllResponsesEnum.BreathingDeep:
                case AllResponsesEnum.BreathingShallow:
                case AllResponsesEnum.BreathingNoNormal:
                case AllResponsesEnum.BreathingNotAtAll:
                case AllResponsesEnum.BreathingGasping:
                    return new SolidColorBrush(Color.FromRgb(30, 200, 30));

                case AllResponsesEnum.HeartOnOff:
                case AllResponsesEnum.HeartRate:
                case AllResponsesEnum.HeartArrythmia:
                case AllResponsesEnum.HeartArrythmiaRate:
                case AllResponsesEnum.HeartStopped:
                case AllResponsesEnum.HeartStoppedConfirmed:
                case AllResponsesEnum.HeartSinus:
                case AllResponsesEnum.HeartBlockI:
                case AllResponsesEnum.HeartBlockII:
                case AllResponsesEnum.HeartBlockIII:
                case AllResponsesEnum.HeartIschemiaII:
                case AllResponsesEnum.HeartIschemiaIICenter:
                case AllResponsesEnum.HeartIschemiaIILeft:
                case AllResponsesEnum.HeartIschemiaIIRight:
                case AllResponsesEnum.HeartForced80Pulse:
                case AllResponsesEnum.TransitionHeart:
                    return new SolidColorBrush(Color.FromRgb(255, 80, 80));

                case AllResponsesEnum.DefibShock:
                case AllResponsesEnum.DefibBlocked:
                case AllResponsesEnum.DefibBlockedNoRelease:
                    return Brushes.Yellow;
                
                case AllResponsesEnum.ShockSinus:
                case AllResponsesEnum.ShockStop:
                case AllResponsesEnum.ShockNoRhythm:
                    return Brushes.Orange;

                case AllResponsesEnum.PupilDilation:
                case AllResponsesEnum.PupilConstriction:
                case AllResponsesEnum.PupilNormalization:
                case AllResponsesEnum.PupilGasp:
                case AllResponsesEnum.PupilFlutter:
                    return new SolidColorBrush(Color.FromRgb(80, 80, 255));

                // These share yellow with the defibrillator group above.
                case AllResponsesEnum.NumberOfComplainerSet:
                case AllResponsesEnum.NumberOfComplainerDecrement:
                case AllResponsesEnum.NumberOfComplainerIncrement:
                case AllResponsesEnum.NumberOfComplainerActivate:
                case AllResponsesEnum.NumberOfComplainerShock:
                case AllResponsesEnum.NumberOfComplainerReset:
                    return Brushes.Yellow;

                case AllResponsesEnum.TransitionPupil:
                case AllResponsesEnum.TransitionNumberOfComplainer:
                case AllResponsesEnum.TransitionSpO2:
                case AllResponsesEnum.TransitionNibp:
                    return new SolidColorBrush(Color.FromRgb(200, 60, 200));

                case AllResponsesEnum.SpO2Value:
                case AllResponsesEnum.SpO2ValueFree:
                case AllResponsesEnum.SpO2Normal:
                case AllResponsesEnum.SpO2LowLimit:
                    return Brushes.Cyan;

                case AllResponsesEnum.NibpPanadol:
                case AllResponsesEnum.NibpUp:
                case AllResponsesEnum.NibpDown:
                    return Brushes.SandyBrown;

                default:
                    return Brushes.White;
            }
        }


    }
}
