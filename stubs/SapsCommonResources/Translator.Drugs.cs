// Stand-in for SapsCommonResources.Translator, drug members (the maker's translation tables for drug
// names, routes and categories). Plain stand-in: no tables here, so each lookup gives its key.
namespace SapsCommonResources
{
    public static partial class Translator
    {
        public static string drugNameTranslate(string drugName) { return drugName; }
        public static string drugAdminTypeTranslate(string adminType) { return adminType; }
        public static string drugCategoryTranslate(string category) { return category; }
    }
}
