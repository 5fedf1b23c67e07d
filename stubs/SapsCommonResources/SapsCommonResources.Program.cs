// Stand-in for SapsCommonResources (the maker's shared texts and resources): the members only the instructor
// program (012) calls, beside Translator.cs and SessionResources.cs. Working replacement (logic): the program's
// name, version and build date come from its entry assembly; the UI culture comes from the start arguments
// ("lang=xx") or the language selected at installation. Translator is partial across the files.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SapsCommonResources
{
    public enum AssemblyInfoEnum
    {
        Title,
        Version,
        BuildDate,
        InstructorApplication
    }

    public static class AssemblyInfo
    {
        static Assembly program;

        /// <summary>Takes the running program (the entry assembly) as the one described.</summary>
        public static void Initialize()
        {
            program = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
        }

        public static string GetAssemblyInfo(AssemblyInfoEnum info)
        {
            if (program == null)
                Initialize();
            AssemblyName name = program.GetName();
            switch (info)
            {
                case AssemblyInfoEnum.Title:
                    AssemblyTitleAttribute title = program.GetCustomAttribute<AssemblyTitleAttribute>();
                    return title != null && title.Title.Length > 0 ? title.Title : name.Name;
                case AssemblyInfoEnum.Version:
                    return name.Version.ToString();
                case AssemblyInfoEnum.BuildDate:
                    return File.GetLastWriteTime(program.Location).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                default:
                    return name.Name + " " + name.Version;
            }
        }
    }

    public static partial class Translator
    {
        /// <summary>The name of a patient of a patient case, in the current language (the name itself without a translation).</summary>
        public static string patientNameTranslate(string name)
        {
            return gettextTranslate(name, false);
        }

        /// <summary>The short description of a patient case, in the current language.</summary>
        public static string patientShortDescriptionTranslate(string description)
        {
            return gettextTranslate(description, false);
        }

        /// <summary>Whether the shared resources are bridged to the program's own texts.</summary>
        public static bool BridgeEnabled { get; private set; }

        /// <summary>The culture of the drug names (aliases) chosen at installation.</summary>
        public static string DrugCulture { get; private set; }

        /// <summary>Sets the UI culture from a "lang=xx" start argument, else from the language chosen at installation.</summary>
        public static void setCultureInfoFromStartArgs(string[] args, string installedLanguage)
        {
            string language = installedLanguage;
            foreach (string arg in args ?? new string[0])
            {
                if (arg.StartsWith("lang=", StringComparison.OrdinalIgnoreCase))
                    language = arg.Substring(5);
            }
            if (string.IsNullOrEmpty(language))
                return;
            CultureInfo culture;
            try { culture = new CultureInfo(language); }
            catch (CultureNotFoundException) { return; }
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public static void SapsCommonResourcesBridge_enableBridge()
        {
            BridgeEnabled = true;
        }

        /// <summary>The drug culture: the one chosen at installation, else the configured language, else the UI language.</summary>
        public static void SetDrugCulture(string language, string drugCultureSelected)
        {
            DrugCulture = !string.IsNullOrEmpty(drugCultureSelected) ? drugCultureSelected
                : !string.IsNullOrEmpty(language) ? language : Locale;
        }

        /// <summary>The program asks whether the system locale should change to the UI language; the stand-in keeps it.</summary>
        public static void QueryAboutChangingSystemLocale(string specificLocale, object owner)
        {
            SystemLocaleQueried = specificLocale;
        }

        public static string SystemLocaleQueried { get; private set; }
    }
}
