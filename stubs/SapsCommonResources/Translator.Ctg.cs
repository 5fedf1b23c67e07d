// Stand-in for SapsCommonResources (more of it: the GUI dialog titles the
// CTG and delivery screens use; plain stand-in, every key is its own text).
namespace SapsCommonResources
{
    public static class GUITranslations
    {
        public static string DialogTitle_EFMEditor
        {
            get { return nameof(DialogTitle_EFMEditor); }
        }

        public static string DialogTitle_SetupADM
        {
            get { return nameof(DialogTitle_SetupADM); }
        }
    }
}
