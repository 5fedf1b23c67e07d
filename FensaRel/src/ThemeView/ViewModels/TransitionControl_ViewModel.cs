/*
 * Holds the chosen duration and curve for a transition, and offers a fixed list of preset duration
 * strings plus every curve value of the enumeration. Binding validation goes through the
 * IDataErrorInfo indexer, which calls IsTimeStringValid, which in turn relies on GetStringAsTime
 * to parse the text.
 */
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace FensaRel.ThemeView.ViewModels
{
    public class TransitionControl_ViewModel :
                              Base_VM,
                               System.ComponentModel.IDataErrorInfo
    {
        public Zalrevel.ScenarioFileLib.Enumerations.TrendCurveEnum TransitionType { get; set; }
        public string TransitionTime { get; set; }

        public List<string> TimeList { get; set; }
        public List<Zalrevel.ScenarioFileLib.Enumerations.TrendCurveEnum> TransitionList { get; set; }

        public TransitionControl_ViewModel()
        {
            // Every preset parses in GetStringAsTime as minutes and seconds, e.g. "0:20" is twenty
            // seconds.
            TimeList = new List<string>() { "0:00", "0:20", "0:40", "1:00", "2:00", "3:00", "4:00", "5:00", "6:00", "8:00", "10:00" };
            TransitionList = new List<TrendCurveEnum>();
            // Fills the list with every defined curve value, so new enumeration members appear
            // without code changes.
            foreach (TrendCurveEnum type in Enum.GetValues(typeof(TrendCurveEnum)).Cast<TrendCurveEnum>())
            {
                TransitionList.Add(type);
            }
        }

        /// <summary>
        /// Chains to this() so both lists are filled before the chosen values are stored.
        /// </summary>
        public TransitionControl_ViewModel(string aTransitionTime, TrendCurveEnum aTransitionType):this()
        {
            TransitionTime = aTransitionTime;
            TransitionType = aTransitionType;
        }

        public static TimeSpan? GetStringAsTime(string value)
        {
            if (value == null)
                return null;
            TimeSpan result = TimeSpan.MinValue;
            bool IsSucces = false;
            // The layouts are tried in order and the first success wins; "m\:s" also accepts
            // single-digit seconds, e.g. "2:5" is two minutes five seconds.
            if (!IsSucces)
                IsSucces = TimeSpan.TryParseExact(value.Trim(), @"mm\:ss", CultureInfo.InvariantCulture, TimeSpanStyles.None, out result);
            if (!IsSucces)
                IsSucces = TimeSpan.TryParseExact(value.Trim(), @"m\:ss", CultureInfo.InvariantCulture, TimeSpanStyles.None, out result);
            if (!IsSucces)
                IsSucces = TimeSpan.TryParseExact(value.Trim(), @"m\:s", CultureInfo.InvariantCulture, TimeSpanStyles.None, out result);
            if (!IsSucces)
            {
                int m;
                // A bare integer is read as seconds, e.g. "90" gives 1:30; on failure result
                // becomes zero but null is returned.
                IsSucces = int.TryParse(value.Trim(), out m);
                result = new TimeSpan(0, 0, 0, m, 0);
            }
            return IsSucces ? result : (TimeSpan?)null;
        }
        public static bool IsTimeStringValid(string value)
        {
            if (!GetStringAsTime(value).HasValue)
                return false;
            return true;
        }

        string _validationError = "";
        public string Error { get { return _validationError; } }
        public string this[string columnName]
        {
            get
            {
                // Cleared on every query, so Error reflects only the last column asked for, and
                // columns other than TransitionTime always give an empty string.
                _validationError = string.Empty;
                if (columnName == "TransitionTime" && !IsTimeStringValid(TransitionTime))
                    _validationError = "Transition time should be on the format 'x:yy', where x is minutes and yy are seconds";
                return _validationError;
            }
        }
    }
}
