// Stand-in for UnifiedTranslation (more of it: the string extension the delivery setup window translates its
// CTG preset names with; plain stand-in, every key is its own text).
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
