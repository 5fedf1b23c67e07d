// Stand-in for SapsCommonResources (the maker's session texts and translations): the members FensaRel's
// events panel and status manager call. Plain stand-in: no translation is held, so a text is its
// alias when one is given, else its key; a value unit is the one the session was given or added.
using System.Globalization;

namespace SapsCommonResources
{
    public partial class SessionResources
    {
        private readonly System.Collections.Generic.Dictionary<string, string> customEventValueUnits = new System.Collections.Generic.Dictionary<string, string>();

        public bool TranslateEvent(string eventId, string alias, out string text)
        {
            text = string.IsNullOrEmpty(alias) ? eventId : alias;
            return text != null;
        }

        public bool TranslateDrug(string drugId, string alias, out string text)
        {
            return TranslateEvent(drugId, alias, out text);
        }

        public bool TranslateEventValue(string eventId, string value, out string text)
        {
            text = value;
            return value != null;
        }

        public bool TranslateEventValueUnit(string eventId, out string unit)
        {
            if (customEventValueUnits.TryGetValue(eventId ?? "", out unit)) return true;
            unit = null;
            return EventValueUnits != null && EventValueUnits.TryGetValue(eventId ?? "", out unit);
        }

        public void AddCustomEventValueUnit(string eventId, string unit)
        {
            customEventValueUnits[eventId] = unit;
        }

        public bool TranslateDrugRoute(string route, ref string text)
        {
            text = route;
            return route != null;
        }

        public bool TranslateDrugRoute(string route, string value, string unit, ref string text)
        {
            text = route + " " + value + " " + unit;
            return route != null;
        }

        public bool TranslateDrugRoute(string route, string value, string dividendUnit, string divisorUnit, ref string text)
        {
            text = route + " " + value + " " + dividendUnit + "/" + divisorUnit;
            return route != null;
        }
    }

    public partial class ScenarioTextResources
    {
        /// <summary>Gives the key itself as the text; false, since no translation is held.</summary>
        public bool TranslatePresentation(string key, ref string text)
        {
            text = key;
            return false;
        }
    }

    public static partial class Translator
    {
        public static string gettextTranslateSpecific(string key, CultureInfo language, bool manikinDependent, bool postProcess)
        {
            return key;
        }

        /// <summary>No picture is held for a value: null.</summary>
        public static System.Drawing.Image guiImageTranslate(string key)
        {
            return null;
        }

        /// <summary>No picture is held for a drug route: null.</summary>
        public static System.Drawing.Image drugImageTranslate(string route)
        {
            return null;
        }
    }
}
