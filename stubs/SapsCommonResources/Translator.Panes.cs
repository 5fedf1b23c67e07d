// Stand-in for SapsCommonResources.Translator (outside resources): the forms FensaRel's session and
// scenario panes call. Plain stand-in: a key is its own text.
namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string patientGroupTranslate(string group) => group;
    }
}

namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string patientIntroductionTranslate(string text) => text;
        public static string patientGeneralLearningObjectivesTranslate(string text) => text;
        public static string patientSpecificLearningObjectivesTranslate(string text) => text;
    }
}
