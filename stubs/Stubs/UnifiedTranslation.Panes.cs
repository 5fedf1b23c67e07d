// Stand-in for UnifiedTranslation, the maker's translation library: members FensaRel's session and scenario
// panes call (issue 10). Plain stand-in: a response or value translates to its own id or value.
using System.Globalization;

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        public static string TranslateResponse(string responseId, bool showKeyOnMissing, SessionTranslationData data)
        {
            return responseId;
        }

        public static string TranslateResponseValue(string responseId, string value, bool showKeyOnMissing, SessionTranslationData data)
        {
            return value;
        }
    }

    public partial class SessionTranslationData
    {
        private static readonly SessionTranslationData instance = new SessionTranslationData();

        public static SessionTranslationData Get()
        {
            return instance;
        }

        /// <summary>The language texts are looked up in.</summary>
        public CultureInfo LookupLanguage { get; set; }
    }
}

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        /// <summary>Which label set the agent texts use (e.g. "HAL"), as the simulator's agent label tells.</summary>
        public static string AGT_LabelUsed { get; set; }
    }
}

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        /// <summary>The text of a key: here the key itself.</summary>
        public static string Translate(string key) => key;
    }
}
