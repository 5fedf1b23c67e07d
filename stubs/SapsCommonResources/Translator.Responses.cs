// Stand-in for SapsCommonResources (more of its Translator): translation of responses, their values and plain keys. Working
// replacement (logic) with the identity translation, as the rest of this stand-in: the value is shown as given.
namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string responseValueTranslate(string response, string value) { return value; }

        public static string gettextTranslate(string key) { return gettextTranslate(key, false); }

        public static string responseTranslate(string response) { return response; }

        public static string responseMappingEnumTranslate(string response, string value) { return value; }
    }
}
