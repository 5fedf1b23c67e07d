// Stand-in for UnifiedTranslation (the maker's translation library): the argument formatting the events
// panel's RFID dialog calls. Working replacement (logic): each "{name}" in the text is replaced by its value.
using System.Collections.Generic;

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
