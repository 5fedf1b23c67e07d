// Stand-in for SapsCommonResources.SessionResources, the per-session texts and units (outside
// resources): plain stand-in. It keeps the session language, the folder of the scenario's own
// resources and the value units it is given; a presentation key is its own text.
using System.Collections.Generic;
using System.Globalization;

namespace SapsCommonResources
{
    public partial class SessionResources
    {
        private static readonly SessionResources instance = new SessionResources();

        public static SessionResources Get()
        {
            return instance;
        }

        private CultureInfo sessionLanguage = new CultureInfo(Translator.SpecificLocale);

        public string ScenarioResourcesDir { get; private set; }
        public IDictionary<string, string> ResponseValueUnits { get; private set; }
        public IDictionary<string, string> EventValueUnits { get; private set; }

        public CultureInfo GetSessionLanguage()
        {
            return sessionLanguage;
        }

        public void SetSessionLanguage(CultureInfo language)
        {
            sessionLanguage = language;
        }

        public void LoadScenarioResourcesFromDir(string dir)
        {
            ScenarioResourcesDir = dir;
        }

        public void SetResponseValueUnits(IDictionary<string, string> units)
        {
            ResponseValueUnits = units;
        }

        public void SetEventValueUnits(IDictionary<string, string> units)
        {
            EventValueUnits = units;
        }

        /// <summary>Gives the key itself as the text; false, since no translation is held.</summary>
        public bool TranslatePresentation(string key, ref string text)
        {
            text = key;
            return false;
        }
    }
}
