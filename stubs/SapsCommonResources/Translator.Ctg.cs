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

    public partial class SessionResources
    {
        /// <summary>Looks a session text up by key; with no session texts, the key is the text.</summary>
        public bool Translate(string key, string defaultText, out string text)
        {
            text = key;
            return false;
        }
    }
}
