/*
 * Builds file-dialog filter strings from location and suffix enums. Each location maps to a suffix
 * group, and each group maps to a semicolon-separated list of wildcard patterns. GetFilter walks
 * the requested locations and pairs a translated label with either the full pattern list or only
 * its first pattern. GetFilterFromRaw formats each pair as "label (patterns) |patterns", joins the
 * entries with "|" and always ends with an all-files entry. All lookups use the dictionary
 * indexer, so an enum value missing from either map throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.UnifiedLogLib;
using Zalrevel.ManikinCapabilitiesHelper;
using System.Reflection;

namespace UnifiedTools
{
    public static class FileLocationFilter
    {
        /// <summary>
        /// Pattern lists per suffix group; GetDefaultSuffix returns the first pattern of each list,
        /// so the order inside each string matters.
        /// </summary>
        static readonly Dictionary<FileSuffixEnum, String> suffices = new Dictionary<FileSuffixEnum, string>
            {
                {FileSuffixEnum.All, "*.*"},
                {FileSuffixEnum.Sound, "*.wav"},
                {FileSuffixEnum.Media, "*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.txt;*.pdf;*.htm;*.html;*.mpg;*.mpeg;*.mp3;*.wma;*.wmv;*.avi;*.wav;*.264"},
                {FileSuffixEnum.Picture, "*.png;*.jpg;*.jpeg;*.bmp;*.gif"},
                {FileSuffixEnum.Document, "*.txt;*.pdf;*.htm;*.html;"},
                {FileSuffixEnum.Text, "*.txt"},
                {FileSuffixEnum.Handler, "*.hnx"},
                {FileSuffixEnum.Trend, "*.tnd"},
                {FileSuffixEnum.Scenario, "*.scx;*.sca;*.sce;*.scb;*.sct;*.scn;*.scj;*.scm"},
                {FileSuffixEnum.LegacyScenario, "*.sca;*.sce;*.scb;*.sct;*.scn;*.scj;*.scm"},
                {FileSuffixEnum.Xml, "*.xml"},
                {FileSuffixEnum.MonitorLayout, "*.monlt"},
                {FileSuffixEnum.Icons, "*.png"},
                {FileSuffixEnum.OfflinePackages, "*.zip"},
                {FileSuffixEnum.Phase, "*.phx"},
                {FileSuffixEnum.IAProfiles, "*.ricfg"},
                {FileSuffixEnum.WindowLayouts, "*"},
                {FileSuffixEnum.CtgFile, "*"},
                { FileSuffixEnum.SavedSessions, "*.ssx"},
                { FileSuffixEnum.PatientActionFiles, "*.useraction"},
                { FileSuffixEnum.Theme, "*.thx"}
            };

        /// <summary>
        /// Returns the raw semicolon-separated list; a suffix not in the map throws
        /// KeyNotFoundException.
        /// </summary>
        public static String GetSuffices(FileSuffixEnum suffix)
        {
            return suffices[suffix];
        }

        /// <summary>
        /// Several locations share one group, e.g. PictureFiles and RadiologyFiles both resolve to
        /// the picture patterns, and SimStoreFiles reuses the scenario patterns.
        /// </summary>
        static readonly Dictionary<FileLocationEnum, FileSuffixEnum> locationToSuffixMap = new Dictionary<FileLocationEnum, FileSuffixEnum>
            {
                {FileLocationEnum.PictureFiles, FileSuffixEnum.Picture},
                {FileLocationEnum.RadiologyFiles, FileSuffixEnum.Picture},
                {FileLocationEnum.LabFiles, FileSuffixEnum.Document},
                {FileLocationEnum.MediaFiles, FileSuffixEnum.Media},
                {FileLocationEnum.ScenarioFiles, FileSuffixEnum.Scenario},
                {FileLocationEnum.VocalFiles, FileSuffixEnum.Sound},
                {FileLocationEnum.HandlerFiles, FileSuffixEnum.Handler},
                {FileLocationEnum.TrendFiles, FileSuffixEnum.Trend},
                {FileLocationEnum.LearningObjectivesFiles, FileSuffixEnum.Text},
                {FileLocationEnum.EquipmentCheckListFiles, FileSuffixEnum.Text},
                {FileLocationEnum.EventsFiles, FileSuffixEnum.Xml},
                {FileLocationEnum.CustomEventsFiles, FileSuffixEnum.Xml},
                {FileLocationEnum.StandardEventsFiles, FileSuffixEnum.Xml},
                {FileLocationEnum.SoundPresetsFiles, FileSuffixEnum.Xml},
                {FileLocationEnum.MonitorLayoutFiles, FileSuffixEnum.MonitorLayout},
                {FileLocationEnum.CategoryIconFiles, FileSuffixEnum.Icons},
                {FileLocationEnum.Default, FileSuffixEnum.All},
                {FileLocationEnum.Base, FileSuffixEnum.All},
                {FileLocationEnum.Resources, FileSuffixEnum.All},
                {FileLocationEnum.OfflinePackages, FileSuffixEnum.OfflinePackages},
                {FileLocationEnum.PhaseFiles, FileSuffixEnum.Phase},
                {FileLocationEnum.IAProfiles, FileSuffixEnum.IAProfiles},
                {FileLocationEnum.WindowLayout, FileSuffixEnum.WindowLayouts},
                {FileLocationEnum.CtgFiles, FileSuffixEnum.CtgFile},
                {FileLocationEnum.SavedSessions, FileSuffixEnum.SavedSessions},
                {FileLocationEnum.Patients, FileSuffixEnum.PatientActionFiles},
                {FileLocationEnum.ThemeFiles, FileSuffixEnum.Theme},
                {FileLocationEnum.SimStoreFiles, FileSuffixEnum.Scenario}
            };

        /// <summary>
        /// Resolves the location's suffix group and delegates; an unmapped location throws
        /// KeyNotFoundException.
        /// </summary>
        public static String GetDefaultSuffix(FileLocationEnum location, bool removeAsterisk)
        {
            return GetDefaultSuffix(locationToSuffixMap[location], removeAsterisk);
        }

        /// <summary>
        /// Returns only the first pattern of the group. Example: Scenario gives "*.scx", or ".scx"
        /// with removeAsterisk; WindowLayouts gives "*", or an empty string with removeAsterisk
        /// since Substring(1) of a one-character string is empty.
        /// </summary>
        public static String GetDefaultSuffix(FileSuffixEnum suffix, bool removeAsterisk)
        {
            String result = "";
            String suffixesRaw = suffices[suffix];
            // String.Split always returns at least one element, so tmp[0] exists; for an empty
            // list t is empty and the method returns an empty string.
            String[] tmp = suffixesRaw.Split(new char[] { ';' });
            if ((tmp != null) && (tmp[0] != null))
            {
                String t = tmp[0];
                if (t.Length > 0)
                {
                    if ((removeAsterisk) && (t[0] == '*'))
                        result = t.Substring(1);
                    else
                        result = t;
                }
            }
            return result;
        }

        /// <summary>
        /// Label, patterns in parentheses for display, then the patterns again as the match part,
        /// e.g. "Sound (*.wav) |*.wav".
        /// </summary>
        static readonly String FilterFormat = "{0} ({1}) |{1}";

        /// <summary>
        /// Consumes args as alternating label, pattern pairs: each label waits in firstItem until
        /// its pattern arrives, then is reset. A trailing label without a pattern is dropped. The
        /// all-files entry is appended last, and the entries are joined with "|" into the
        /// label|pattern|label|pattern layout that file dialogs expect.
        /// </summary>
        static String GetFilterFromRaw(params String[] args)
        {
            List<String> list = new List<string>();
            String firstItem = null;
            foreach (var item in args)
            {
                if (firstItem == null)
                    firstItem = item;
                else
                {
                    list.Add(String.Format(FilterFormat, firstItem, item));
                    firstItem = null;
                }
            }

            // Uses the translation key "Filter_AllFiles" with the "*.*" pattern.
            list.Add(String.Format(FilterFormat, TranslatePresentationEnum("Filter", "AllFiles"), suffices[FileSuffixEnum.All]));

            return String.Join("|", list.ToArray());
        }

        /// <summary>
        /// Example: GetFilter(false, VocalFiles) adds the label translated from "FileLocationEnum_"
        /// plus FileLocationManager.NameOf(VocalFiles), then "*.wav", giving "label (*.wav)
        /// |*.wav|" followed by the all-files entry. With firstSuffixOnly, Media contributes only
        /// "*.png".
        /// </summary>
        public static String GetFilter(bool firstSuffixOnly, params FileLocationEnum[] locations)
        {
            List<String> list = new List<string>();            
            foreach (var item in locations)
            {
                list.Add(TranslatePresentationEnum("FileLocationEnum", FileLocationManager.NameOf(item)));
                var suffix = locationToSuffixMap[item];
                list.Add(firstSuffixOnly ? GetDefaultSuffix(suffix, false) : GetSuffices(suffix));
            }
            return GetFilterFromRaw(list.ToArray());
        }

       
        /// <summary>
        /// Returns one value per public static field of T, parsed by name without regard to case;
        /// if T is not an enum type, Enum.Parse throws ArgumentException.
        /// </summary>
        public static List<T> GetNames<T>()
        {
            Type type = typeof(T);
            List<T> result = new List<T>();
            FieldInfo[] infos = type.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var item in infos)
            {
                result.Add((T)Enum.Parse(type, item.Name, true));
            }

            return result;
        }

        /// <summary>
        /// Builds the key "enumName_enumValue", e.g. "Filter_AllFiles", and passes it to the
        /// session translator with false and no session data.
        /// </summary>
        public static String TranslatePresentationEnum(String enumName, String enumValue)
        {
            String raw = enumName + "_" + enumValue;
            return UnifiedTranslation.Translator.TranslateSession(raw, false, (UnifiedTranslation.SessionTranslationData)null);
        }


    }
}
