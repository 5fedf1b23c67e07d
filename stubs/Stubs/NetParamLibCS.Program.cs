// Stand-in for NetParamLibCS (the parameter side of the simulator link): the members only the instructor
// program (012) calls, beside NetParamLibCS.cs. Working replacement (logic): CultureConverter translates a key
// through the translator the program sets (its ZalrevelTranslator); without one a key is its own text.
namespace NetParamLibCS
{
    public static class CultureConverter
    {
        public static Translator ActiveTranslator { get; set; }

        public static string translate(string key)
        {
            return ActiveTranslator != null ? ActiveTranslator.translate(key) : key;
        }
    }
}
