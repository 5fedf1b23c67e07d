// Stand-in for SapsCommonResources.Translator (outside resources): the forms FensaRel's session and
// scenario panes call (issue 10). Plain stand-in: a key is its own text.
namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string gettextTranslate(string key)
        {
            return key;
        }
    }
}
