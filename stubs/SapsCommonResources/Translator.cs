// Stand-in for SapsCommonResources.Translator, the program's text lookup (outside resources): plain
// stand-in. It holds no translations, so every key is its own text, and the language is the
// current UI culture.
using System.Globalization;

namespace SapsCommonResources
{
    public static partial class Translator
    {
        /// <summary>Two-letter language of the user interface, e.g. "en" (also for the invariant culture).</summary>
        public static string Locale
        {
            get { return new CultureInfo(SpecificLocale).TwoLetterISOLanguageName; }
        }

        /// <summary>Specific culture name of the user interface, e.g. "en-US".</summary>
        public static string SpecificLocale
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                return culture.IsNeutralCulture || culture.Name.Length == 0 ? "en-US" : culture.Name;
            }
        }

        public static string gettextTranslate(string key, bool manikinDependent)
        {
            return key;
        }
    }
}
