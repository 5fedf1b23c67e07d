// Stand-in for SapsCommonResources.SessionResources (outside resources): members FensaRel's session and
// scenario panes call (issue 10). Working replacement (logic) for the package reader: a scenario package
// is a zip file, and its patient file is the entry named patient.xml (any folder, any case); a plain
// XML file is its own content. Texts are plain stand-ins: a key is its own text.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SapsCommonResources
{
    public partial class SessionResources
    {
        /// <summary>The patient XML of a scenario package, or null when the package has none.</summary>
        public static string GetPatientFileAsString(string packagePath)
        {
            if (string.IsNullOrEmpty(packagePath) || !File.Exists(packagePath))
                return null;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(packagePath))
                {
                    ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => string.Equals(e.Name, "patient.xml", StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                        return null;
                    using (var reader = new StreamReader(entry.Open()))
                        return reader.ReadToEnd();
                }
            }
            catch (InvalidDataException)
            {
                return File.ReadAllText(packagePath);
            }
        }
    }
}

namespace SapsCommonResources
{
    public partial class SessionResources
    {
        /// <summary>The scenario's own texts: comment scales (grade key to text), none until a scenario gives them.</summary>
        public ScenarioTextResources Resources { get; } = new ScenarioTextResources();

        /// <summary>The same comment scales as Resources.CommentScales.</summary>
        public System.Collections.Generic.Dictionary<string, string> CommentScales => Resources.CommentScales;

        /// <summary>A session text: the key is its own text.</summary>
        public bool TranslateSession(string key, out string text)
        {
            text = key;
            return key != null;
        }

        /// <summary>A session text with its arguments; the key is its own text, true when a text was found.</summary>
        public bool Translate(string key, string arguments, out string text)
        {
            text = key;
            return key != null;
        }
    }

    public class ScenarioTextResources
    {
        /// <summary>A session text with its "{name}" place holders filled from args; the key is its own text.</summary>
        public bool TranslateSessionWithArgs(string key, System.Collections.Generic.Dictionary<string, string> args, out string text)
        {
            text = key;
            if (text != null && args != null)
                foreach (var arg in args)
                    text = text.Replace("{" + arg.Key + "}", arg.Value);
            return key != null;
        }

        public System.Collections.Generic.Dictionary<string, string> CommentScales { get; } = new System.Collections.Generic.Dictionary<string, string>();
    }
}
