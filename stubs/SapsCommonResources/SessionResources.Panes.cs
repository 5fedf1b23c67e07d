// Stand-in for SapsCommonResources.SessionResources (outside resources): members FensaRel's session and
// scenario panes call. Working replacement (logic) for the package reader: a scenario package
// is a zip file holding patient.xml, scenario.xml, scenarioinfo.xml and its images (any folder, any case);
// a plain XML file is its own patient file. Texts are plain stand-ins: a key is its own text.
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
            byte[] data = ReadEntry(packagePath, "patient.xml");
            return data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        }

        /// <summary>The scenario XML (or another named file) of a scenario package, or null when it has none.</summary>
        public static string GetScenarioFileAsString(string packagePath, string entryName = "scenario.xml")
        {
            byte[] data = ReadEntry(packagePath, entryName);
            return data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        }

        /// <summary>The scenario information XML of a scenario package, or null when it has none.</summary>
        public static string GetScenarioInfo(string packagePath)
        {
            return GetScenarioFileAsString(packagePath, "scenarioinfo.xml");
        }

        /// <summary>An image file of a scenario package, or null when it has none.</summary>
        public static byte[] GetScenarioImage(string packagePath, string imageName)
        {
            return string.IsNullOrEmpty(imageName) ? null : ReadEntry(packagePath, Path.GetFileName(imageName));
        }

        /// <summary>The bytes of the package entry of this name (any folder, any case); a plain XML file is its own patient file.</summary>
        static byte[] ReadEntry(string packagePath, string entryName)
        {
            if (string.IsNullOrEmpty(packagePath) || !File.Exists(packagePath))
                return null;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(packagePath))
                {
                    ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => string.Equals(e.Name, entryName, StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                        return null;
                    using (var stream = entry.Open())
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        return copy.ToArray();
                    }
                }
            }
            catch (InvalidDataException)
            {
                return entryName == "patient.xml" ? File.ReadAllBytes(packagePath) : null;
            }
        }

        /// <summary>A response value's text: the value itself.</summary>
        public bool TranslateResponseValue(string responseId, string value, bool showKeyOnMissing, ref string text)
        {
            text = value;
            return false;
        }

        /// <summary>A response's text: its id.</summary>
        public bool TranslateResponse(string responseId, ref string text)
        {
            return TranslateResponse(responseId, false, ref text);
        }

        /// <summary>A response's text: its id.</summary>
        public bool TranslateResponse(string responseId, bool showKeyOnMissing, ref string text)
        {
            text = responseId;
            return false;
        }

        /// <summary>
        /// The languages a scenario can be shown in (its default language first, then its alternatives) as
        /// culture name and display name; the index of the session language among them, else 0.
        /// </summary>
        public int GetLanguageMenuItems(string defaultLanguage, System.Collections.Generic.List<string> alternativeLanguages, string scenarioPath, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> languages)
        {
            languages = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            var names = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(defaultLanguage)) names.Add(defaultLanguage);
            if (alternativeLanguages != null) names.AddRange(alternativeLanguages.Where(l => !string.IsNullOrEmpty(l) && !names.Contains(l)));
            foreach (string name in names)
                languages.Add(new System.Collections.Generic.KeyValuePair<string, string>(name, name));
            int index = names.IndexOf(GetSessionLanguage().Name);
            return index < 0 ? 0 : index;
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

    public partial class ScenarioTextResources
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
