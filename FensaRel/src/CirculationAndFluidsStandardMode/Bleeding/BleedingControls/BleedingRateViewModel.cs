/*
 * Holds the settings of a bleeding rate slider and publishes each change through property
 * notifications for a bound view. The constructor fetches the capabilities model once, and the
 * Config setter later reads it to pick the slider's small step, big step and maximum. Several
 * setters also notify the values derived from them. IsVenous refreshes BleedingTypeIndex, the
 * feedback rate refreshes BleedingCategoryText, and Config refreshes Unit and ShowBleedingType.
 * Max is shared by the slider and by the category thresholds, so the category scaling follows
 * whichever config was last set.
 */
using System.Collections.Generic;
using Lleap.Ui.Base.Bases;
using SapsCommonResources;
using FensaRel.Controls;
using FensaRel.Properties;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    public class BleedingRateViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Read only in the Config setter. If it is null, the null-conditional lookup there falls
        /// back to the default maximum.
        /// </summary>
        private ManikinCapabilitiesModel capabilities;
        private bool _isVenous;
        /// <summary>
        /// -1 means no factor has been selected yet.
        /// </summary>
        private int _bleedingRateFactor = -1;
        private int _bleedingRateMlPerMin;
        private int _bleedingRateMlPerMinFeedback;
        private string _title = Translator.gettextTranslate("Bleeding rate:");
        private bool _showBleedingRateFactor;
        /// <summary>
        /// These defaults match the values the non-SimMan3G branch of Config sets. Until Config is
        /// assigned, the slider steps by 30 and 60 up to 200.
        /// </summary>
        private int smallChange = 30;
        private int bigChange = 60;
        private int max = 200;
        private bool snapToTick = true;
        private List<HorizontalSliderTickItem> _ticks = new List<HorizontalSliderTickItem>();
        /// <summary>
        /// Writing this public field directly skips the Config setter, so the steps, the maximum
        /// and the notifications are left unchanged.
        /// </summary>
        public BleedingRateConfig _config;

        public BleedingRateViewModel()
        {
            capabilities = ManikinCapabilitiesModel.get();
        }

        /// <summary>
        /// The bleeding type choice is only offered for the SimMan3G config.
        /// </summary>
        public bool ShowBleedingType
        {
            get { return Config == BleedingRateConfig.SimMan3G; }
        }

        public bool IsVenous
        {
            get { return _isVenous; }
            set
            {
                _isVenous = value;
                NotifyPropertyChanged("IsVenous");
                // BleedingTypeIndex is computed from _isVenous, so its change has to be raised
                // here as well as for IsVenous.
                NotifyPropertyChanged("BleedingTypeIndex");
            }
        }

        /// <summary>
        /// Index 0 is venous and 1 is the other type. Setting the index updates IsVenous.
        /// </summary>
        public int BleedingTypeIndex
        {
            get
            {
                return _isVenous ? 0 : 1;
            }
            set
            {
                // Any value other than 0, such as 1, 2 or -1, counts as not venous.
                IsVenous = value == 0;
                NotifyPropertyChanged("BleedingTypeIndex");
            }
        }

        public int BleedingRateMlPerMin
        {
            get { return _bleedingRateMlPerMin; }
            set
            {
                _bleedingRateMlPerMin = value;
                NotifyPropertyChanged(() => BleedingRateMlPerMin);
            }
        }

        public int BleedingRateMlPerMinFeedback
        {
            get { return _bleedingRateMlPerMinFeedback; }
            set
            {
                _bleedingRateMlPerMinFeedback = value;
                NotifyPropertyChanged(() => BleedingRateMlPerMinFeedback);
                // The category label is computed from the feedback rate, so it is refreshed with
                // it.
                NotifyPropertyChanged(() => BleedingCategoryText);
            }
        }

        /// <summary>
        /// The feedback rate is scaled to a 0-200 range first. With Max 100, a feedback of 40 gives
        /// 80, which is Moderate. Below 25 on that scale no label is shown.
        /// </summary>
        public string BleedingCategoryText
        {
            get
            {
                // The scale maps the current Max onto 200: Max 200 gives a factor of 1 and Max 100
                // gives 2.
                double scale = 200.0 / this.Max;
                double percent = _bleedingRateMlPerMinFeedback * scale; 
                if (percent < 25)
                    return null;
                // The bands are 25 up to below 75 for Mild, 75 up to below 150 for Moderate, and
                // 150 and above for Severe. With Max 200, a feedback of 150 gives exactly 150,
                // which is Severe.
                if (percent < 75)
                    return Resources.BleedingCategory_Mild;
                if (percent < 150)
                    return Resources.BleedingCategory_Moderate;

                return Resources.BleedingCategory_Severe;
            }
        }

        public bool ShowBleedingRateFactor
        {
            get { return _showBleedingRateFactor; }
            set
            {
                _showBleedingRateFactor = value;
                NotifyPropertyChanged("ShowBleedingRateFactor");
            }
        }

        public int BleedingRateFactorIndex
        {
            get { return _bleedingRateFactor; }
            set
            {
                // The value is stored as given, with no check against the range of available
                // factors.
                _bleedingRateFactor = value;
                NotifyPropertyChanged("BleedingRateFactorIndex");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// The config picks the slider steps. The maximum comes from the capability range, with 100
        /// for SimMan3G or 200 otherwise when no range is available.
        /// </summary>
        public BleedingRateConfig Config
        {
            get { return _config; }
            set
            {
                _config = value;
                if (Config == BleedingRateConfig.SimMan3G)
                {
                    // The steps are set through their properties, so the slider is notified of
                    // them before Config itself is announced.
                    SmallChange = 10;
                    BigChange = 25;
                    // The ?? default applies when capabilities is null or the range lookup returns
                    // null. Otherwise the range's Max is cast to int, which drops any fraction.
                    Max = (int)(capabilities?.GetRange((AllResponsesEnum)145,
                        PlatformNameEnum.Any, (ManikinNameEnum)8)?.Max ?? 100);
                }
                else
                {
                    SmallChange = 30;
                    BigChange = 60;
                    Max = (int)(capabilities?.GetRange((AllResponsesEnum)145,
                        PlatformNameEnum.Any, (ManikinNameEnum)8)?.Max ?? 200);
                }
                // Unit and ShowBleedingType are both computed from Config, so they are refreshed
                // here.
                NotifyPropertyChanged("Config");
                NotifyPropertyChanged("Unit");
                NotifyPropertyChanged("ShowBleedingType");
            }
        }

        public int SmallChange
        {
            get { return smallChange; }
            set 
            {
                smallChange = value;
                NotifyPropertyChanged("SmallChange");   
            }

        }

        public List<HorizontalSliderTickItem> Ticks
        {
            get { return _ticks; }
            set 
            {
                _ticks = value;
                NotifyPropertyChanged("Ticks");
                // SnapToTick is announced with Ticks even though its value does not change, so
                // bound views read it again when the tick list is replaced.
                NotifyPropertyChanged("SnapToTick");
            }
        }

        public int BigChange 
        {
            get { return bigChange; }
            set
            {
                bigChange = value;
                NotifyPropertyChanged("BigChange");    
            }
        }

        public int Max
        {
            get { return max; }
            set
            {
                max = value;
                NotifyPropertyChanged("Max");
            }
        }

        /// <summary>
        /// SimMan3G rates have no unit, so an empty string is returned for it.
        /// </summary>
        public string Unit
        {
            get
            {
                if (Config == BleedingRateConfig.SimMan3G)
                    return "";

                // For every config other than SimMan3G the unit is the translated
                // millilitres-per-minute text.
                return Translator.gettextTranslate("ml/min");
            }
        }

        public bool SnapToTick
        {
            get { return snapToTick; }
            set
            {
                // Only this setter changes the flag, and it starts out true.
                snapToTick = value;
                NotifyPropertyChanged("SnapToTick");
            }
        }
    }
}
