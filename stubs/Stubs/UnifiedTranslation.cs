// Stand-in for UnifiedTranslation, the maker's translation library (its translation tables are not in the repo).
// Plain stand-in: every key translates to itself. Members called by 003 only; other parts add theirs.
// Stand-in for UnifiedTranslation (the maker's translation library): the argument formatting the events
// panel's RFID dialog calls. Working replacement (logic): each "{name}" in the text is replaced by its value.
// Stand-in for UnifiedTranslation (more of it: the string extension the delivery setup window translates its
// CTG preset names with; plain stand-in, every key is its own text).
// Stand-in for UnifiedTranslation, the maker's translation library: members FensaRel's session and scenario
// panes call. Plain stand-in: a response or value translates to its own id or value.
// Stand-in for UnifiedTranslation (more of its Translator): the response-value translations FensaRel's uterus
// tone view calls. Plain stand-in: every value translates to itself.
using System.Globalization;
using System.Collections.Generic;

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        /// <summary>The text of a presentation key in the given culture: here the key itself.</summary>
        public static string TranslatePresentation(string key, CultureInfo culture)
        {
            return key;
        }

        /// <summary>The text of a session key: here the key itself.</summary>
        public static string TranslateSession(string key, bool showKeyOnMissing, SessionTranslationData data)
        {
            return key;
        }
    }

    /// <summary>Translation settings of a session.</summary>
    public partial class SessionTranslationData
    {
    }
}

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        public static string FormatWithArgs(string text, Dictionary<string, string> args)
        {
            if (text != null && args != null)
                foreach (var arg in args)
                    text = text.Replace("{" + arg.Key + "}", arg.Value);
            return text;
        }
    }
}

namespace UnifiedTranslation
{
    public static class StringTranslationExtensions
    {
        public static string Translate(this string key, bool postProcessText = true, bool dontAddMissingString = false)
        {
            return key;
        }
    }
}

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

namespace UnifiedTranslation
{
    public static partial class Translator
    {
        public static string TranslateResponseMappingEnum(string response, string value, bool showKeyOnMissing)
        {
            return value;
        }

        public static string TranslateResponseValue(string response, string value, bool showKeyOnMissing)
        {
            return value;
        }
    }
}
