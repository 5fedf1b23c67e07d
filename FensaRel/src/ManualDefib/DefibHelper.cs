/*
 * Maps the translator's current locale to the name of the language folder that holds defibrillator
 * sounds. Locale strings are matched exactly, and any locale without a match falls back to a
 * default folder.
 */
using System;


namespace FensaRel.ManualDefib
{
    /// <summary>
    /// class which provide different helper functions for the defibarillator application
    /// </summary>
    public static class DefibHelper
    {
        /// <summary>
        /// Get the folder name in the SAPS installation folder for the currennt culture.
        /// </summary>
        public static String getLocalizedSoundsFolder()
        {
            String current = SapsCommonResources.Translator.SpecificLocale;

            // CompareTo returning 0 means equal, so "de" matches but "de-DE" does not, and "de-DE"
            // ends up in the default folder.
            if (current.CompareTo("ja") == 0)
            {
                return "Lang-japanese";
            }
            else if (current.CompareTo("ko") == 0)
            {
                return "Lang-Korean";
            }
            else if (current.CompareTo("zh-CN") == 0)
            {
                return "Lang-ChineseSimpl";
            }
            else if (current.CompareTo("pt-BR") == 0)
            {
                return "Lang-PortugueseBR";
            }
            else if (current.CompareTo("de") == 0)
            {
                return "Lang-German";
            }
            else if (current.CompareTo("es") == 0)
            {
                return "Lang-Spanish";
            }
            else if (current.CompareTo("fr") == 0)
            {
                return "Lang-French";
            }
            else if (current.CompareTo("nl") == 0)
            {
                return "Lang-Dutch";
            }
            else if (current.CompareTo("pl") == 0)
            {
                return "Lang-Polish";
            }
            else if (current.CompareTo("it") == 0)
            {
                return "Lang-Italian";
            }
            else if (current.CompareTo("en-US") == 0)
            {
                // Only "en-US" gets its own English folder; "en" and "en-GB" fall through to the
                // default.
                return "Lang-EngUs";
            }
            else
            {
                // Fallback for every locale not listed above, including regional variants such as
                // "pt-PT" or "fr-CA".
                return "Lang-Eng";
            }
        }
    }
}
