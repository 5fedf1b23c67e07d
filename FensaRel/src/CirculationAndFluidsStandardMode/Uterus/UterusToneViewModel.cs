/*
 * Holds the uterus tone state behind a horizontal slider and animates a black arrow marker toward
 * the actual tone. Manikin capability data builds the tone choices, slider ticks and massage
 * response choices. The current values are then read from the uterus service through the same path
 * as live updates. Incoming tones are stored inverted as 100 minus the value. Each change of the
 * actual tone starts a 20 ms timer that moves the smoothed arrow one spring step per tick and
 * stops once it is within half a pixel of its target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using ElteNoPublic.Tools;
using FensaRel.Controls;
using SimulatorService.EventArgTypes;
using UnifiedTranslation;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;

namespace FensaRel.CirculationAndFluidsStandardMode.Uterus
{
    public class UterusToneViewModel : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread, so the smoothed position is
        /// updated and notified off the UI thread.
        /// </summary>
        private readonly Timer _smoothTimer;

        /// <summary>
        /// Arrow velocity in pixels per second, carried from tick to tick by the spring step.
        /// </summary>
        private double _smoothTravelSpeed;

        private const double SmoothAnimationThresholdPixels = 0.5;
        private const int SmoothTimerIntervalMs = 20;
        private const double SpringConstant = 5.0;

        #endregion

        public int UterusMassageResponseNumChoices => UterusMassageResponseChoices.Count;

        private string _uterusMassageResponse = null;
        public string UterusMassageResponse
        {
            get => _uterusMassageResponse;
            set
            {
                _uterusMassageResponse = value;
                NotifyPropertyChanged("UterusMassageResponse");
            }
        }
        private bool _showFeedback = true;
        public bool ShowFeedback
        {
            get => _showFeedback;
            set
            {
                _showFeedback = value;
                NotifyPropertyChanged("ShowFeedback");
            }
        }
        private double _uterusBlackArrowPixelPositionSmoothed = 0;
        /// <summary>
        /// Arrow position over a track 12 pixels narrower than the slider, e.g. width 212 and
        /// actual tone 50 give 100.
        /// </summary>
        public double UterusBlackArrowPixelPosition => (_uterusSliderWidth - 12) * UterusActualTone / 100;
        public double UterusBlackArrowPixelPositionSmoothed
        {
            get => _uterusBlackArrowPixelPositionSmoothed;
            set
            {
                if (value != _uterusBlackArrowPixelPositionSmoothed)
                {
                    _uterusBlackArrowPixelPositionSmoothed = value;
                    NotifyPropertyChanged("UterusBlackArrowPixelPositionSmoothed");
                }
            }
        }
        private double _uterusSliderWidth = 1;
        public double UterusSliderWidth
        {
            get => _uterusSliderWidth;
            set
            {
                _uterusSliderWidth = value;
                NotifyPropertyChanged("UterusSliderWidth");
                // Width feeds UterusBlackArrowPixelPosition, so that derived value is notified
                // too.
                NotifyPropertyChanged("UterusBlackArrowPixelPosition");
            }
        }
        public List<UterusToneChoice> UterusToneChoices { get; private set; } = new List<UterusToneChoice>();
        private int _uterusTone;
        public int UterusTone
        {
            get => _uterusTone;
            set
            {
                _uterusTone = value;
                NotifyPropertyChanged("UterusTone");
            }
        }
        private int _uterusActualTone;
        public List<UterusMassageResponseChoice> UterusMassageResponseChoices { get; private set; } = new List<UterusMassageResponseChoice>();
        public int UterusActualTone
        {
            get => _uterusActualTone;
            set
            {
                _uterusActualTone = value;
                NotifyPropertyChanged("UterusActualTone");
                NotifyPropertyChanged("UterusBlackArrowPixelPosition");
                // Restarts the smoothing timer so the smoothed arrow follows the new target; the
                // timer stops itself again on arrival.
                _smoothTimer.Enabled = true;
            }
        }
        private List<HorizontalSliderTickItem> _ticks = new List<HorizontalSliderTickItem>();
        public List<HorizontalSliderTickItem> Ticks
        {
            get => _ticks;
            set
            {
                _ticks = value;
                NotifyPropertyChanged("Ticks");
            }
        }
        public UterusToneViewModel()
        {
            _smoothTimer = new Timer(SmoothTimerIntervalMs);
            _smoothTimer.Elapsed += SmoothTimer_Elapsed;
            // Starts enabled; the first tick stops it again unless the target has already moved
            // away from the smoothed position.
            _smoothTimer.Enabled = true;
        }
        /// <summary>
        /// Updates the model from the contents of the event arg
        /// </summary>
        /// <param name="args">The arguments given by the event subscription</param>
        public void UpdateFromArgs(UterusEventArgs args)
        {
            try
            {
                // Both tones are inverted, e.g. 30 becomes 70; UpdateGUIFromCapabilities places
                // ticks at 100 minus each choice to match.
                UterusTone = 100 - args.UterusTone;
                UterusActualTone = 100 - args.UterusActualTone;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in UpdateFromArgs");
            }
            // A separate try block keeps a failure in the tone update from skipping the massage
            // response.
            try
            {
                this.UterusMassageResponse = args.UterusMassageResponse.ToString();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in UpdateFromArgs");
            }
        }

        public void UpdateGUIFromCapabilities(Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel capabilities,
            Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum manikin,
            SimulatorService.UterusService uterusService, Func<string, object> resourcesFinder)
        {
            try
            {
                List<string> choices = capabilities.GetChoices(AllResponsesEnum.Uterus, manikin);
                string MappingEnumName;
                var enumMap = ManikinCapabilitiesModel.get().GetEnumMap(AllResponsesEnum.Uterus, out MappingEnumName, manikin);
                // Both lists are replaced and start empty, so a null choice list leaves no tone
                // choices or ticks.
                UterusToneChoices = new List<UterusToneChoice>();
                Ticks = new List<HorizontalSliderTickItem>();
                if (choices != null)
                {
                    foreach (object choiceStr in choices)
                    {
                        // Each choice name is mapped to a numeric string and parsed. A parse
                        // failure goes to the outer catch, which also skips the massage choices
                        // and the refresh below.
                        int choice = int.Parse(enumMap.LookUp(choiceStr.ToString()));
                        UterusToneChoices.Add(new UterusToneChoice(choice, Translator.TranslateResponseMappingEnum(AllResponsesEnumToString(AllResponsesEnum.Uterus), choiceStr.ToString(), false)));
                        HorizontalSliderTickItem tmpTick = new HorizontalSliderTickItem(100 - choice, false);
                        Ticks.Add(tmpTick);
                    }
                }
                // This local shadows the property of the same name, hence the this. prefix on the
                // property below.
                List<string> UterusMassageResponseChoices = capabilities.GetChoices(AllResponsesEnum.UterusMassageResponse, manikin);
                this.UterusMassageResponseChoices = new List<UterusMassageResponseChoice>();
                if (UterusMassageResponseChoices != null)
                {
                    foreach (object choiceStr in UterusMassageResponseChoices)
                    {
                        this.UterusMassageResponseChoices.Add(new UterusMassageResponseChoice(choiceStr.ToString(), Translator.TranslateResponseValue(AllResponsesEnumToString(AllResponsesEnum.UterusMassageResponse), choiceStr.ToString(), false)));
                    }
                }
                // Reads the service's current values through the same path as live events, so
                // inversion and the arrow timer behave the same.
                UpdateFromArgs(new UterusEventArgs(uterusService.UterusMassageResponse, uterusService.PregnantUterusTone, uterusService.UterusActualTone));
                // The lists are filled in place, and UterusToneChoices has a private setter
                // without notification, so bindings are told about them explicitly here.
                NotifyPropertyChanged("UterusToneChoices");
                NotifyPropertyChanged("UterusMassageResponseChoices");
                NotifyPropertyChanged("UterusMassageResponseNumChoices");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in UpdateGUIFromCapabilities");
            }
        }

        private void SmoothTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UterusBlackArrowPixelPositionSmoothed = CriticallyDampedSpring(
                UterusBlackArrowPixelPosition, UterusBlackArrowPixelPositionSmoothed, ref _smoothTravelSpeed, _smoothTimer.Interval / 1000.0, SpringConstant);              
            var distance = Math.Abs(UterusBlackArrowPixelPosition - UterusBlackArrowPixelPositionSmoothed);
            // Keeps ticking while more than half a pixel remains; the UterusActualTone setter
            // restarts it.
            _smoothTimer.Enabled = distance > SmoothAnimationThresholdPixels;
        }

        /// <summary>
        /// One step of a spring with damping 2 times the square root of the constant, the critical
        /// value for unit mass. Speed is updated before position. For example, target 100, current
        /// 0, speed 0, dt 0.02 and constant 5 give acceleration 500, speed 10 and a new position of
        /// 0.2.
        /// </summary>
        private static double CriticallyDampedSpring(double target, double current, ref double speed, double dt, double springConstant)
        {
            double distanceToTarget = (target - current) * springConstant;
            double damping = -speed * 2.0 * Math.Sqrt(springConstant);
            double acceleration = distanceToTarget + damping;
            speed += acceleration * dt;
            double finalPosition = speed * dt;
            return current + finalPosition;
        }
    }
}
