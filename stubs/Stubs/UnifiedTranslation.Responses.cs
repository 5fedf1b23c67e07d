// Stand-in for UnifiedTranslation (more of its Translator): the response-value translations FensaRel's uterus
// tone view calls. Plain stand-in: every value translates to itself.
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
