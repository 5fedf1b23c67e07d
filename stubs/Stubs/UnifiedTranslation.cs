// Stand-in for UnifiedTranslation, the maker's translation library (its translation tables are not in the repo).
// Plain stand-in: every key translates to itself. Members called by 003 only; other parts add theirs.
using System.Globalization;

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
