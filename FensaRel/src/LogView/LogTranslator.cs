using System.Collections.Generic;
using System.Text;
using SapsCommonResources;

namespace FensaRel.LogView
{
    /// <summary>
    /// The log view's translator (called as FensaRel.Resources.Resources, a name that as a namespace would hide
    /// Properties.Resources from the files that write a bare Resources.X): turns the ids and keys of a session log into the texts shown, through the
    /// program's translation tables (SapsCommonResources for presentation and drug texts, UnifiedTranslation for
    /// session, event and response texts). Arguments of a text replace their "{name}" place holders.
    /// </summary>
    public static class LogTranslator
    {
        public static bool Translate(string key, Dictionary<string, string> args, out string text)
        {
            text = WithArgs(Translator.gettextTranslate(key, false), args);
            return text != key;
        }

        public static bool TranslatePresentation(string key, ref string text)
        {
            return SessionResources.Get().TranslatePresentation(key, ref text);
        }

        public static bool TranslateSession(string key, out string text)
        {
            text = UnifiedTranslation.Translator.TranslateSession(key, false, UnifiedTranslation.SessionTranslationData.Get());
            return text != key;
        }

        public static bool TranslateSessionWithArgs(string key, Dictionary<string, string> args, out string text)
        {
            bool found = TranslateSession(key, out text);
            text = WithArgs(text, args);
            return found;
        }

        public static bool TranslateInstructorFeedback(string feedback, Dictionary<string, string> args, ref string text)
        {
            return Translate("InstructorFeedback_" + feedback, args, out text);
        }

        /// <summary>The event's text; an alias given by the scenario is shown in its place.</summary>
        public static bool TranslateEvent(string eventId, string alias, out string text)
        {
            if (!string.IsNullOrEmpty(alias))
                return TranslateSession(alias, out text);
            return TranslateSession(eventId, out text);
        }

        public static bool TranslateEventValue(string eventId, string value, out string text)
        {
            return TranslateSession(eventId + "_" + value, out text) || (text = value) == null;
        }

        /// <summary>The unit of an event's values, or "" when the event has none.</summary>
        public static bool TranslateEventValueUnit(string eventId, out string units)
        {
            IDictionary<string, string> known = SessionResources.Get().EventValueUnits;
            string unit;
            units = known != null && known.TryGetValue(eventId, out unit) ? unit : "";
            return units.Length > 0;
        }

        public static bool TranslateResponse(string responseId, ref string text)
        {
            text = UnifiedTranslation.Translator.TranslateResponse(responseId, false, UnifiedTranslation.SessionTranslationData.Get());
            return text != responseId;
        }

        public static bool TranslateResponseValue(string responseId, string value, bool showKeyOnMissing, ref string text)
        {
            text = UnifiedTranslation.Translator.TranslateResponseValue(responseId, value, showKeyOnMissing, UnifiedTranslation.SessionTranslationData.Get());
            return text != value;
        }

        /// <summary>
        /// A drug administration as one line: name (or the scenario's alias), route, dose, concentration in
        /// brackets, then started/stopped and the cap time when the log gives them, e.g.
        /// "Adrenaline IV 1 mg (0.1 mg/ml)".
        /// </summary>
        public static bool TranslateFormattedDrug(string drugId, string routeId, string dose, string concentration, bool isStartedValid, bool hasStarted, int capTotalSeconds, string alias, ref string text)
        {
            var line = new StringBuilder(string.IsNullOrEmpty(alias) ? Translator.drugNameTranslate(drugId) : alias);
            if (!string.IsNullOrEmpty(routeId))
                line.Append(' ').Append(Translator.drugAdminTypeTranslate(routeId));
            if (!string.IsNullOrEmpty(dose))
                line.Append(' ').Append(dose);
            if (!string.IsNullOrEmpty(concentration))
                line.Append(" (").Append(concentration).Append(')');
            if (isStartedValid)
                line.Append(' ').Append(Translator.gettextTranslate(hasStarted ? "DrugStarted" : "DrugStopped", false));
            if (capTotalSeconds > 0)
                line.Append(' ').Append(capTotalSeconds).Append(" s");
            text = line.ToString();
            return true;
        }

        static string WithArgs(string text, Dictionary<string, string> args)
        {
            if (args != null && text != null)
                foreach (KeyValuePair<string, string> arg in args)
                    text = text.Replace("{" + arg.Key + "}", arg.Value);
            return text;
        }
    }
}
