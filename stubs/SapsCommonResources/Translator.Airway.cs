// Stand-in for SapsCommonResources (more of its Translator): the manikin-dependent forms that the airway sliders
// and controls call. Working replacement (logic) with the identity translation, as the rest of this stand-in.
namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string gettextTranslateManikinDependent(string key) { return gettextTranslate(key, true); }

        public static string responseValueTranslate(string response, string value, string manikin) { return responseValueTranslate(response, value); }

        public static string responseTranslate(string response, string manikin) { return responseTranslate(response); }
    }
}
