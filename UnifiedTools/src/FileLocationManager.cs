/*
 * Maps each FileLocationEnum to a folder and keeps that map as a list of SettingsFileLocation
 * entries, saved as XML under the common application data folder. The constructor calls Load. Load
 * reads the saved XML through FromXml, or else scrapes an older settings file, copies the entries
 * in, and then UpdateToCurrentVersion adds any missing configurable entries with default paths.
 * Stored paths are relative or start with a "{SpecialFolder}" prefix; GetPathWithoutCategory
 * anchors them to the Base entry and expands them, and GetCategoryPath adds an Infant, Child or
 * Adult subfolder chosen from the manikin state set by the ManikinTypeChanged,
 * ManikinGenderChanged, ManikinAgeChanged and SetAgeThresholds calls. CreateDirectories creates
 * the folders and fills them from installed resource folders found through the registry, returning
 * files that differ as conflicts for CopyConflicts to overwrite.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ManikinCapabilities = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel;

using UnifiedTranslation;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace UnifiedTools
{
    /// <summary>
    /// Holds the location list and the current manikin state used to pick category subfolders, and
    /// is also the root type for XmlSerializer. Only public read-write instance members are
    /// written, so FileLocations is its only serialized state. ForcedLocale is excluded by
    /// XmlIgnore, and protected fields are not written at all.
    /// </summary>
    public class FileLocationManager
    {
        /// <summary>
        /// When false, every path getter returns null, DefaultBasePath is null and
        /// CreateDirectories does nothing. Instances made by the XML deserializer keep the default
        /// value, false.
        /// </summary>
        protected bool IsStandardFilesystem;
        /// <summary>
        /// Becomes the default path of the CustomEventsFiles entry in SetBasePathDefault. It is
        /// null on deserialized instances.
        /// </summary>
        protected string SystemRoot;
        /// <summary>
        /// When set, GetPathWithoutCategory looks for vocal files under "Other
        /// languages\&lt;two-letter language&gt;" below the vocal folder. For example, a locale of
        /// "de-DE" gives "Other languages\de", which is used only if that folder exists.
        /// </summary>
        [XmlIgnore]
        public CultureInfo ForcedLocale;
        /// <summary>
        /// Holds the enum's default value until ManikinTypeChanged runs. The GetPath overload with
        /// two parameters passes it as a non-null manikin type, so GetCategoryPath always enters
        /// its category branch for that overload.
        /// </summary>
        protected ManikinNameEnum ManikinType;
        /// <summary>
        /// Null until ManikinTypeChanged fills it. Membership picks the Infant subfolder when no
        /// age-based choice applies.
        /// </summary>
        protected List<ManikinNameEnum> InfantManikins;
        /// <summary>
        /// Null until ManikinTypeChanged fills it. Membership picks the Child subfolder when the
        /// manikin is not in the infant group and no age-based choice applies.
        /// </summary>
        protected List<ManikinNameEnum> ChildManikins;
        /// <summary>
        /// Read only for adult VocalFiles paths, where "female" in any case selects Adult\Female
        /// and any other value selects Adult\Male. Null until ManikinGenderChanged receives a
        /// non-null value.
        /// </summary>
        protected string GenderType;
        // A negative age means none is known; the thresholds stay null until SetAgeThresholds.
        protected double ManikinAge = -1;
        /// <summary>
        /// Exclusive upper age for the Child subfolder when age-based selection is active. Ages at
        /// or above it fall through to Adult.
        /// </summary>
        protected double? AgeThresholdAdult;
        /// <summary>
        /// Exclusive upper age for the Infant subfolder. Its being non-null is what turns on
        /// age-based selection in GetCategoryPath.
        /// </summary>
        protected double? AgeThresholdChild;

        /// <summary>
        /// Name of the saved XML file. GetSaveFileLocation places it in a fixed folder under
        /// CommonApplicationData.
        /// </summary>
        protected string FileName = "FileLocations.xml";

        /// <summary>
        /// Entries are looked up by the first match on FileLocation, and BasePath reads index 0.
        /// When the list starts empty, it is filled in ConfigurableFileLocations order, which puts
        /// Base at index 0.
        /// </summary>
        private List<SettingsFileLocation> fileLocations = new List<SettingsFileLocation>();

        #region SpecialFolders

        /// <summary>
        /// Registry key path below HKEY_LOCAL_MACHINE. CreateDirectories reads the Path value under
        /// this key to find one installed resource root.
        /// </summary>
        public static String ResourceSimDesignerKey = @"Software\Zalrevel Medical\SimDesigner";
        /// <summary>
        /// Second registry key path below HKEY_LOCAL_MACHINE whose Path value gives another
        /// installed resource root. It is used by every entry from the second block of the table
        /// onward.
        /// </summary>
        public static String ResourceIAKey = @"Software\Zalrevel Medical\Zalrevel Instructor Application";
        /// <summary>
        /// Name of the registry value that holds the install folder under both keys.
        /// </summary>
        private static String ResourceKeyValueName = @"Path";

        /// <summary>
        /// One copy rule: a folder below the install path named in the registry, the location it is
        /// copied into, and an optional file-name ending that a file must have to be copied.
        /// </summary>
        private class ResourceSourceLocation
        {
            public String registryKeyGivingPath;
            public String registryValueGivingPath;
            public String sourceDirectory;
            public FileLocationEnum targetFileLocation;
            /// <summary>
            /// Matched against the end of the full source file name, ignoring case. When it is
            /// null, every file is copied.
            /// </summary>
            public String sourcePattern;

            /// <summary>
            /// Argument order differs from field order: the file ending comes before the target
            /// location.
            /// </summary>
            public ResourceSourceLocation(String reg, String regVal, String source, String sourcePatt, FileLocationEnum target)
            {
                registryKeyGivingPath = reg;
                registryValueGivingPath = regVal;
                sourceDirectory = source;
                targetFileLocation = target;
                sourcePattern = sourcePatt;
            }
        }
        /// <summary>
        /// Walked in order by CreateDirectories. Eleven resource folders are listed for each of the
        /// two keys, followed by six folders under the second key only. The profiles folder appears
        /// twice with different endings, so files with either ending are copied. TrendFiles
        /// receives files from three sources. CopyDir copies only files that are absent from the
        /// target, so when two sources hold the same file name, the earlier row's file lands and a
        /// differing later one is reported as a conflict.
        /// </summary>
        private static ResourceSourceLocation[] ResourceSourceLocations = new ResourceSourceLocation[]
        {
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Category icon files", null, FileLocationEnum.CategoryIconFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Handler files", null, FileLocationEnum.HandlerFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Trend files", null, FileLocationEnum.TrendFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Vocal files", null, FileLocationEnum.VocalFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Radiology files", null, FileLocationEnum.RadiologyFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Monitor layout files", null, FileLocationEnum.MonitorLayoutFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Media files", null, FileLocationEnum.MediaFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Lab files", null, FileLocationEnum.LabFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Phase files", null, FileLocationEnum.PhaseFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\Picture files", null, FileLocationEnum.PictureFiles),
            new ResourceSourceLocation(ResourceSimDesignerKey, ResourceKeyValueName, @"Resources\CTG files", null, FileLocationEnum.CtgFiles),

            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Category icon files", null, FileLocationEnum.CategoryIconFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Handler files", null, FileLocationEnum.HandlerFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Trend files", null, FileLocationEnum.TrendFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Vocal files", null, FileLocationEnum.VocalFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Radiology files", null, FileLocationEnum.RadiologyFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Monitor layout files", null, FileLocationEnum.MonitorLayoutFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Media files", null, FileLocationEnum.MediaFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Lab files", null, FileLocationEnum.LabFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Phase files", null, FileLocationEnum.PhaseFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\Picture files", null, FileLocationEnum.PictureFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"Resources\CTG files", null, FileLocationEnum.CtgFiles),

            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\patients", null, FileLocationEnum.Patients),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\profiles", ".ricfg", FileLocationEnum.IAProfiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\profiles", ".cfgtemplate", FileLocationEnum.IAProfiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\userdata\default\scenarios", null, FileLocationEnum.ScenarioFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\userdata\default\trends", null, FileLocationEnum.TrendFiles),
            new ResourceSourceLocation(ResourceIAKey, ResourceKeyValueName, @"ri\Window layouts", null, FileLocationEnum.WindowLayout),
        };

        /// <summary>
        /// A list with the order of the special folders to 
        /// contract when calculating a generic path
        /// </summary>
        private readonly List<Environment.SpecialFolder> SpecialFoldersToContract = new List<Environment.SpecialFolder>()
        {
            Environment.SpecialFolder.ApplicationData, 
            Environment.SpecialFolder.Desktop, 
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.Personal, 
           
            Environment.SpecialFolder.Personal, 
            Environment.SpecialFolder.MyMusic, 
            Environment.SpecialFolder.MyPictures, 
            Environment.SpecialFolder.MyVideos, 
            Environment.SpecialFolder.CommonProgramFiles, 
            Environment.SpecialFolder.ProgramFiles, 
            Environment.SpecialFolder.Programs, 
            Environment.SpecialFolder.Templates, 
            Environment.SpecialFolder.DesktopDirectory, 
            Environment.SpecialFolder.LocalApplicationData, 
            Environment.SpecialFolder.System, 
        };

        #endregion SpecialFolders
    
        /// <summary>
        /// We only allow configuration of the items in this list
        /// </summary>
        private readonly static List<FileLocationEnum> ConfigurableFileLocations = new List<FileLocationEnum>()
        {
            FileLocationEnum.Base,
            FileLocationEnum.CustomEventsFiles,
            FileLocationEnum.ScenarioFiles,
            FileLocationEnum.Default, 
               
            FileLocationEnum.PictureFiles,
            FileLocationEnum.RadiologyFiles,
            FileLocationEnum.LabFiles,
            FileLocationEnum.MediaFiles,
            FileLocationEnum.VocalFiles,
            FileLocationEnum.HandlerFiles,
            FileLocationEnum.TrendFiles,
            FileLocationEnum.MonitorLayoutFiles,
            FileLocationEnum.CategoryIconFiles,
            FileLocationEnum.PhaseFiles,

            FileLocationEnum.Patients,
            FileLocationEnum.IAProfiles,
            FileLocationEnum.SavedSessions,
            FileLocationEnum.WindowLayout,
            FileLocationEnum.CtgFiles,
            FileLocationEnum.ThemeFiles,
            FileLocationEnum.SimStoreFiles,
        };

        /// <summary>
        /// Built once per process and shared by FromXml and ToXml.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(FileLocationManager));

        /// <summary>
        /// this is for the XML Deserializer
        /// </summary>
        public FileLocationManager()
        {
        }

        /// <summary>
        /// Sets the fields before calling Load, because Load and UpdateToCurrentVersion read
        /// FileName, IsStandardFilesystem and SystemRoot. A locale name that CultureInfo does not
        /// recognise throws CultureNotFoundException here.
        /// </summary>
        public FileLocationManager(bool standardFileSystem, string systemRoot, string aForcedLocale, string aFilename= "FileLocations.xml")
        {
            FileName = aFilename;
            // An explicit null overrides the default parameter value, so the default name is
            // restored here.
            if(FileName==null)
            {
                FileName = "FileLocations.xml";
            }

            this.IsStandardFilesystem = standardFileSystem;
            this.SystemRoot = systemRoot;
            // A null locale leaves vocal paths on the configured folder and never switches
            // language.
            this.ForcedLocale = (aForcedLocale==null)? null : new CultureInfo(aForcedLocale);

            // Every construction through this overload reads the disk, including the constructions
            // inside Clone and NewSettings.
            this.Load();
        }

        /// <summary>
        /// Stores the type for the GetPath overloads that use the current state. It also fetches
        /// the infant and child groups from the capabilities model again on each call, replacing
        /// any earlier lists.
        /// </summary>
        public void ManikinTypeChanged(ManikinNameEnum manikinType)
        {
            ManikinType = manikinType;

            // Whenever the user adds receives new manikin capabilities, this method could be called before it is 
            // fully loaded. So don't throw an exception here, just be lenient
            InfantManikins = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().GetGroup("Infant");
            ChildManikins = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().GetGroup("Child");
        }

        /// <summary>
        /// Converts the name with ManikinNameEnumFromString from the statically imported
        /// Enumerations and then takes the typed path.
        /// </summary>
        public void ManikinTypeChanged(string manikinType)
        {
            ManikinTypeChanged(ManikinNameEnumFromString(manikinType));
        }

        /// <summary>
        /// A negative value makes the GetPath overloads treat the age as unknown, which disables
        /// age-based subfolder choice.
        /// </summary>
        public void ManikinAgeChanged(double age)
        {
            ManikinAge = age;
        }

        /// <summary>
        /// Ages below child count as Infant, below adult as Child, the rest as Adult. There are no geriatric
        /// folders, so geriatric ages use the Adult ones.
        /// </summary>
        public void SetAgeThresholds(double geriatric, double adult, double child)
        {
            // Once both thresholds are set, any known age drives the choice. For example, with
            // child 2 and adult 12, age 1 gives Infant, age 5 gives Child, and ages 12 and 30 give
            // Adult.
            AgeThresholdAdult = adult;
            AgeThresholdChild = child;
        }

        /// <summary>
        /// A null argument is ignored, so the previous gender stays in effect.
        /// </summary>
        public void ManikinGenderChanged(string genderTypeEnum)
        {
            if(genderTypeEnum!=null)
            {
                GenderType = genderTypeEnum;
            }
        }

        /// <summary>
        /// Location of the file that Load reads first and Save writes: a fixed subfolder chain
        /// under CommonApplicationData ending in FileName.
        /// </summary>
        protected string GetSaveFileLocation()
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"), "SimSW"), FileName);
        }

        /// <summary>
        /// Location of the older settings file whose SettingsFileLocation elements are scraped when
        /// the main file is missing or fails to load.
        /// </summary>
        protected string GetSimDesignerSaveFileLocation()
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"), "SimDesigner"), "sys"), "Settings.xml");
        }

        /// <summary>
        /// Loads settings from the saved file
        /// </summary>
        public void Load()
        {
            // Tries the main file first, then the older file. Whatever it finds replaces the
            // current list, and the list is then completed with defaults.
            string filename = GetSaveFileLocation();

            // Stays null when nothing could be read, which triggers the fallback to the older
            // file.
            FileLocationManager tempSettings = null;
            // Remember to restore the last values salved in settings
            try
            {
                // A missing file skips straight to the fallback. A malformed file throws inside
                // FromXml, the exception is caught below, and tempSettings stays null.
                if (File.Exists(filename))
                {
                    // FromXml wraps the base stream in its own reader and disposes it.
                    StreamReader saveFile = File.OpenText(filename);
                    tempSettings = FileLocationManager.FromXml(saveFile.BaseStream);
                    saveFile.Close();
                }
            }
            catch (Exception e)
            {
            }

            // Reached when the main file is absent or could not be deserialized.
            if (tempSettings == null)
            {
                // If the file doesn't exist, look at the settings file for SimDesigner and create this one based on the stuff in there.
                try
                {
                    // The old file has a strange structure, which we need to parse to be able to load it.

                    filename = GetSimDesignerSaveFileLocation();

                    // Throws when the older file is absent. The catch below swallows the
                    // exception, and tempSettings stays null.
                    StreamReader saveFile = File.OpenText(filename);

                    // The parameterless constructor does not call Load, so no recursion happens.
                    // From here on, tempSettings is non-null, and any entries added before a later
                    // exception are still copied in.
                    tempSettings = new FileLocationManager();

                    // A small state machine tracks the pair. currentElementName remembers the last
                    // start tag. fileLocationsFound becomes true at a SettingsFileLocation tag and
                    // false after that entry's Path text. For example,
                    // <SettingsFileLocation><FileLocation>TrendFiles</FileLocation><Path>X</Path></SettingsFileLocation>
                    // yields the entry (TrendFiles, "X").
                    string currentElementName = null;
                    bool fileLocationsFound = false;
                    SettingsFileLocation newLocation = new SettingsFileLocation();
                    using (XmlReader reader = XmlReader.Create(saveFile.BaseStream))
                    {
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    // Updated for every start tag, including tags outside any
                                    // SettingsFileLocation.
                                    currentElementName = reader.Name;
                                    if (!fileLocationsFound && currentElementName.Equals("SettingsFileLocation"))
                                    {
                                        fileLocationsFound = true;
                                    }
                                    break;

                                // Only text content reaches this case. An empty <Path/> produces
                                // no Text node, so no entry is added for that location, and the
                                // flag stays set until a later Path text arrives.
                                case XmlNodeType.Text:
                                    if (fileLocationsFound)
                                    {
                                        if (currentElementName.Equals("FileLocation"))
                                        {
                                            // A fresh entry is started at each FileLocation text,
                                            // which discards any previous entry that never
                                            // received a Path.
                                            newLocation = new SettingsFileLocation();
                                            try
                                            {
                                                // Parsing ignores case and accepts alias names. For
                                                // example, "eTrend" parses to TrendFiles. An unknown
                                                // name throws and is ignored here, so the entry
                                                // keeps its initial FileLocation and is still added
                                                // if a Path follows.
                                                newLocation.FileLocation = (FileLocationEnum)Enum.Parse(typeof(FileLocationEnum), reader.Value, true);
                                            }
                                            catch
                                            {
                                                // Ignore this location
                                            }
                                        }
                                        else if (currentElementName.Equals("Path"))
                                        {
                                            // The Path text completes the entry. Clearing the flag
                                            // stops further text from changing it until the next
                                            // SettingsFileLocation tag.
                                            newLocation.Path = reader.Value;
                                            fileLocationsFound = false;

                                            tempSettings.FileLocations.Add(newLocation);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    saveFile.Close();
                }
                catch (Exception e)
                {
                    // If there is no file to load, we just skip it
                }
            }

            // Replaces the current list with copies of what was read.
            if (tempSettings != null)
            {
                CopyFrom(tempSettings);
            }

            // Runs even when nothing was read. An empty list then receives every configurable
            // location with its default path.
            UpdateToCurrentVersion();
        }

        /// <summary>
        /// Saves settings to the saved file
        /// </summary>
        public void Save()
        {
            // Writes to the same file that Load reads first. If the folder is missing or not
            // writable, the exception is swallowed and nothing is saved.
            string filename = GetSaveFileLocation();

            try
            {
                using (StreamWriter saveFile = File.CreateText(filename))
                {
                    // Only FileLocations ends up in the XML; the manikin state and constructor
                    // settings are not written.
                    FileLocationManager.ToXml(this, saveFile.BaseStream);

                    saveFile.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// We use this method for deserializing the FileLocationManager from an Xml stream
        /// </summary>
        /// <param name="xml"></param>
        public static FileLocationManager FromXml(System.IO.Stream xml)
        {
            FileLocationManager settings;

            using (StreamReader reader = new StreamReader(xml))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A document containing a DTD makes the reader throw XmlException. With
                // XmlResolver set to null, no external resources are fetched while reading.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    // The serializer builds the instance with the parameterless constructor, so
                    // Load does not run and the protected fields keep their defaults.
                    settings = (FileLocationManager)serializer.Deserialize(xmlReader);
                }
            }

            // Adds any configurable location that is missing from the file. Because
            // IsStandardFilesystem and SystemRoot are still defaults here, the added Base and
            // CustomEventsFiles entries get null paths.
            settings.UpdateToCurrentVersion();

            return settings;
        }


        /// <summary>
        /// This method updates the read settings from an older version to fit the current
        /// version
        /// </summary>
        private void UpdateToCurrentVersion()
        {
            // Collects only the entries added in this pass. Defaults are applied to them alone, so
            // paths read from disk keep their stored values.
            List<SettingsFileLocation> updatedFileLocations = new List<SettingsFileLocation>();

            // If we adds a new default file location after this program version was released, add the new file locations
            foreach (FileLocationEnum enumValue in ConfigurableFileLocations)
            {
                bool found = false;

                // Linear search for an entry of this location. Duplicate entries from the file are
                // left as they are.
                foreach (var fileLocation in FileLocations)
                {
                    if (fileLocation.FileLocation == enumValue)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // Starts with a null path, which the two default passes below fill.
                    var newLocation = new SettingsFileLocation(enumValue, null);
                    updatedFileLocations.Add(newLocation);
                    // Added to the live list too, at its end, so an existing list keeps its order.
                    FileLocations.Add(newLocation);
                }
            }

            // Ensure that the base path has the correct value
            SetBasePathDefault(updatedFileLocations);
            // Runs after the base pass. Base and CustomEventsFiles are skipped here, so the values
            // that SetBasePathDefault gave them stay.
            SetDependentPathDefaults(updatedFileLocations);
        }

        /// <summary>
        /// We use this method for serializing the FileLocationManager into an Xml stream
        /// </summary>
        /// <param name="xml"></param>
        public static void ToXml(FileLocationManager settings, System.IO.Stream xml)
        {
            // Writes only the public read-write state, which is the FileLocations list.
            serializer.Serialize(xml, settings);
        }


        /// <summary>
        /// We use this method for deep copying
        /// </summary>
        public FileLocationManager Clone()
        {
            // The constructor first loads from disk, and CopyFrom then overwrites that list with
            // this instance's entries. The manikin type, gender, age and thresholds are not
            // copied. The locale round-trips through its name, for example "de-DE".
            FileLocationManager newManager = new FileLocationManager(this.IsStandardFilesystem, this.SystemRoot,(this.ForcedLocale==null)? null : this.ForcedLocale.ToString(), this.FileName);

            newManager.CopyFrom(this);

            return newManager;
        }

        /// <summary>
        /// Copies the other object by value
        /// </summary>
        /// <param name="other"></param>
        public void CopyFrom(FileLocationManager other)
        {
            // Clears before copying. Passing this same instance therefore empties the list,
            // because the source and the target are one list.
            FileLocations.Clear();
            foreach (SettingsFileLocation fileLocation in other.FileLocations)
            {
                // Each entry is rebuilt through the SettingsFileLocation copy constructor rather
                // than shared.
                FileLocations.Add(new SettingsFileLocation(fileLocation));
            }
        }


        #region SystemDependentDefaultValues

        /// <summary>
        /// Folder name that DefaultBasePath appends to the Personal folder.
        /// </summary>
        private static string ZalrevelSimulationSimDesignerDirectory
        {
            get
            {
                return "Zalrevel Simulation";
            }
        }

        /// <summary>
        /// The default path used when the base path is empty
        /// </summary>
        private string DefaultBasePath
        {
            get
            {
                if (IsStandardFilesystem)
                {
                    // Example result: "{Personal}\Zalrevel Simulation", which expands to a folder
                    // under the user's documents.
                    return "{" + Environment.SpecialFolder.Personal.ToString() + "}" + Path.DirectorySeparatorChar + ZalrevelSimulationSimDesignerDirectory;
                }
                else
                {
                    // With no standard filesystem there is no default base, so the Base entry's
                    // path becomes null.
                    return null;
                }
            }
        }


        #endregion SystemDependentDefaultValues

        /// <summary>
        /// used by the request configuration scenario
        /// </summary>
        /// <param name="systemRoot"></param>
        /// <returns></returns>
        public static FileLocationManager NewSettings(bool isStandardFileSystem, string systemRoot, CultureInfo ForcedLocale)
        {
            // The constructor already loads and completes the list from disk. The loop below then
            // appends one more entry per configurable location.
            FileLocationManager newSettings = new FileLocationManager(isStandardFileSystem, systemRoot, ForcedLocale.ToString());

            // Initialize all the file locations
            foreach (FileLocationEnum enumValue in ConfigurableFileLocations)
            {
                newSettings.FileLocations.Add(new SettingsFileLocation(enumValue, null));
            }

            // Both passes run over the whole list, so every entry, including the ones loaded from
            // disk, is reset to its default.
            newSettings.SetBasePathDefault();
            newSettings.SetDependentPathDefaults();

            return newSettings;
        }

        /// <summary>
        /// Resets every entry except Base and CustomEventsFiles to its default, discarding the
        /// configured paths.
        /// </summary>
        public void SetDependentPathDefaults()
        {
            SetDependentPathDefaults(FileLocations);
        }

        /// <summary>
        /// Only the given entries are changed. UpdateToCurrentVersion passes just its newly added
        /// ones.
        /// </summary>
        private void SetDependentPathDefaults(List<SettingsFileLocation> fileLocations)
        {
            foreach (var location in fileLocations)
            {
                SetDependenPathDefault(location);
            }
        }

        /// <summary>
        /// Builds default paths from translated names under invariant culture, so folder names do
        /// not follow the UI language. For example, TrendFiles becomes the translation of
        /// "FileLocationEnum_Resources", a separator, and the translation of
        /// "FileLocationEnum_TrendFiles". The result is relative and is anchored to the Base path
        /// when it is read.
        /// </summary>
        private void SetDependenPathDefault(SettingsFileLocation location)
        {
            string basePath = TranslatePresentationEnum("FileLocationEnum", FileLocationEnum.Resources.ToString());
            string defaultPath = TranslatePresentationEnum("FileLocationEnum", FileLocationEnum.Default.ToString());

            // If it is a special item
            if (location.FileLocation == FileLocationEnum.Base)
            {
                // Base and CustomEventsFiles get their values from SetBasePathDefault, and
                // CheckPath leaves them unchanged.
                return;
            }
            else if (location.FileLocation == FileLocationEnum.CustomEventsFiles)
            {
                return;
            }
            else if (location.FileLocation == FileLocationEnum.Resources)
            {
                // Resources is not in ConfigurableFileLocations, so this branch runs only for an
                // entry that came from a loaded file.
                location.Path = basePath;
            }
            else if (location.FileLocation == FileLocationEnum.Default)
            {
                location.Path = defaultPath;
            }
            else if (location.FileLocation == FileLocationEnum.IAProfiles || location.FileLocation == FileLocationEnum.WindowLayout)
            {
                // Profiles and window layouts go below the Default folder instead of the Resources
                // folder. NameOf is used rather than ToString because aliases share values;
                // ScenarioFiles, for example, also has the names eScenario and SCENARIOS.
                location.Path = defaultPath + Path.DirectorySeparatorChar + TranslatePresentationEnum("FileLocationEnum", NameOf(location.FileLocation));
            }
            else if (location.FileLocation == FileLocationEnum.SavedSessions ||
                location.FileLocation == FileLocationEnum.Patients ||
                location.FileLocation == FileLocationEnum.ScenarioFiles)
            {
                // These three sit directly below Base, with no Resources or Default folder in
                // between.
                location.Path = TranslatePresentationEnum("FileLocationEnum", NameOf(location.FileLocation));
            }
            else
            {
                // Every remaining location goes below the Resources folder.
                location.Path = basePath + Path.DirectorySeparatorChar + TranslatePresentationEnum("FileLocationEnum", NameOf(location.FileLocation));
            }
        }

        public void SetBasePathDefault()
        {
            SetBasePathDefault(this.fileLocations);
        }

        /// <summary>
        /// Sets the Base entry to DefaultBasePath, for example "{Personal}" followed by the folder
        /// name, or null. It also sets CustomEventsFiles to SystemRoot, for every matching entry in
        /// the given list.
        /// </summary>
        public void SetBasePathDefault(List<SettingsFileLocation> fileLocations)
        {
            foreach (var location in fileLocations)
            {
                if (location.FileLocation == FileLocationEnum.Base)
                {
                    location.Path = DefaultBasePath;
                }
                else if (location.FileLocation == FileLocationEnum.CustomEventsFiles)
                {
                    location.Path = SystemRoot;
                }
            }
        }

      
        /// <summary>
        /// The only instance member that XmlSerializer reads and writes. The setter replaces the
        /// list object itself rather than its contents.
        /// </summary>
        public List<SettingsFileLocation> FileLocations
        {
            get
            {
                return fileLocations;
            }
            set
            {
                fileLocations = value;
            }
        }


        #region Methods

        /// <summary>
        /// Contracts the path at the front
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string ContractPath(string path)
        {
            // Walks the folders in list order and replaces the front of the path with a "{Name}"
            // token. After one replacement the path starts with "{", which no real folder path
            // does, so the first match in list order wins. For example, "<AppData>\X" becomes
            // "{ApplicationData}\X".
            foreach (Environment.SpecialFolder special in SpecialFoldersToContract)
            {
                string folderPath = Environment.GetFolderPath(special);

                // Folders that are unavailable return an empty string. Skipping them prevents
                // every path from matching the empty prefix.
                if (folderPath.Length > 0 && path.StartsWith(folderPath))
                {
                    path = "{" + special.ToString() + "}" + path.Substring(folderPath.Length);
                }
            }

            return path;
        }

        /// <summary>
        /// Expands the path at the front
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string ExpandPath(string expanded, bool moveUpIfNonExistent)
        {
            // Expand the beginning of the path
            if (expanded.IndexOf('{') == 0)
            {
                // Reads the token between the braces. A leading "{" with no "}" gives a negative
                // length, and Substring throws.
                int pos = expanded.IndexOf('}');
                string endString = expanded.Substring(1, pos - 1);

                // If it was not one of the special directories, just continue
                Environment.SpecialFolder specialFolder;
                // A token that is not a SpecialFolder name is left in place, and GetFullPath then
                // resolves the whole text against the current directory.
                if (Enum.TryParse<Environment.SpecialFolder>(endString, out specialFolder))
                {
                    // For example, "{Personal}\Sims" becomes the Documents path, a separator, and
                    // "\Sims". The doubled separator is collapsed by GetFullPath below.
                    expanded = Environment.GetFolderPath(specialFolder) + Path.DirectorySeparatorChar + expanded.Substring(pos + 1);
                }
            }

            // Remove any unhealthy characters (like double back slashes etc.)
            expanded = Path.GetFullPath(expanded);

            
            // If we don't find any on disk, get the next backlash down - until we find one
            if(moveUpIfNonExistent)
            {
                // Climbs to the nearest existing ancestor. For example, if "C:\A\B\C" is absent
                // and only "C:\A" exists, it becomes "C:\A\B" and then "C:\A". The loop stops once
                // no separator is left.
                while(!Directory.Exists(expanded))
                {
                    int indexOfLastSeparator = expanded.LastIndexOf(Path.DirectorySeparatorChar);
                    if(indexOfLastSeparator>=0)
                    {
                        expanded = expanded.Substring(0, indexOfLastSeparator);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return expanded;
        }

        /// <summary>
        /// The base folder is resolved first, and the translated scenario-type name is then added
        /// and expanded with climbing, so a missing scenario-type folder yields its nearest
        /// existing parent.
        /// </summary>
        public string GetScenarioTypePath(FileLocationEnum fileLocation, string scenarioTypeEnum)
        {
            if (!IsStandardFilesystem)
            {
                return null;
            }

            return ExpandPath(GetPathWithoutCategory(fileLocation) + Path.DirectorySeparatorChar + TranslatePresentationEnum("ScenarioTypeEnum", scenarioTypeEnum), true);
        }

        /// <summary>
        /// Same as the scenario-type lookup, but with the translated manikin name. Climbing can be
        /// turned off so that the caller gets the exact path.
        /// </summary>
        public string GetManikinTypePath(FileLocationEnum fileLocation, string manikinTypeEnum, bool stepUpIfNonExistant = true)
        {
            if (!IsStandardFilesystem)
            {
                return null;
            }

            return ExpandPath(GetPathWithoutCategory(fileLocation) + Path.DirectorySeparatorChar + TranslatePresentationEnum("ManikinNameEnum", manikinTypeEnum), stepUpIfNonExistant);
        }

        /// <summary>
        /// Reads index 0, so it gives the Base path only while the Base entry is first in the list.
        /// </summary>
        private string BasePath
        {
            get
            {
                return fileLocations[0].Path;
            }
        }

        /// <summary>
        /// Uses the stored manikin state. ManikinType is always passed as non-null here, so a
        /// category subfolder is always tried.
        /// </summary>
        public string GetPath(FileLocationEnum fileLocation, bool stepUpIfNonExistant = true)
        {
            return GetCategoryPath(fileLocation, this.ManikinType, this.GenderType, this.ManikinAge, stepUpIfNonExistant);
        }

        /// <summary>
        /// Passes age -1, so age thresholds are ignored. With both the type and the gender null, no
        /// category is tried and the uncategorized folder is returned.
        /// </summary>
        public string GetPath(FileLocationEnum fileLocation, ManikinNameEnum? manikinType, string gender, bool stepUpIfNonExistant = true)
        {
            return GetCategoryPath(fileLocation, manikinType, gender, -1, stepUpIfNonExistant);
        }

        public string GetPath(FileLocationEnum fileLocation, string gender, double age, bool stepUpIfNonExistant = true)
        {
            // This call reaches the five-parameter overload, which replaces the null manikin type
            // with the stored one.
            return GetPath(fileLocation, null, gender, age, stepUpIfNonExistant);
        }

        /// <summary>
        /// A null manikin type or gender, or a negative age, stands for the active manikin's.
        /// </summary>
        public string GetPath(FileLocationEnum fileLocation, string manikinType, string gender, double age, bool stepUpIfNonExistant)
        {
            // Each argument falls back to the stored value separately. For example, a null manikin
            // type with age 4 uses the current ManikinType together with age 4.
            return GetCategoryPath(fileLocation, manikinType == null ? this.ManikinType : ManikinNameEnumFromString(manikinType), gender ?? this.GenderType, age < 0 ? this.ManikinAge : age, stepUpIfNonExistant);
        }

        private string GetCategoryPath(FileLocationEnum fileLocation, ManikinNameEnum? manikinType, string gender, double age, bool stepUpIfNonExistant)
        {
            // Remains empty when no category applies, which selects the uncategorized lookup
            // further down.
            string path = "";

            // Once SetAgeThresholds was called, a known age picks the Infant, Child or Adult
            // subfolder. Otherwise Infant and Child subfolders are only picked once
            // ManikinTypeChanged has filled the group lists; while they are null every manikin is
            // treated as adult.
            bool byAge = age >= 0 && AgeThresholdChild != null;
            // With no type, no gender and no usable age, no category can be chosen, so the block
            // is skipped.
            if (manikinType!=null || gender != null || byAge)
            {
                // In age mode, the comparison uses the lifted nullable less-than, and both
                // thresholds are set together in SetAgeThresholds. Outside age mode, group
                // membership decides, and a null group list never matches.
                if (byAge ? age < AgeThresholdChild : manikinType!=null && InfantManikins != null && InfantManikins.Contains((ManikinNameEnum)manikinType))
                {
                    // The base folder here follows the caller's climbing flag. The subfolder
                    // itself is checked for existence below.
                    path = System.IO.Path.Combine(this.GetPathWithoutCategory(fileLocation, stepUpIfNonExistant), "Infant");
                }
                else if (byAge ? age < AgeThresholdAdult : manikinType!=null && ChildManikins != null && ChildManikins.Contains((ManikinNameEnum)manikinType))
                {
                    path = System.IO.Path.Combine(this.GetPathWithoutCategory(fileLocation, stepUpIfNonExistant), "Child");
                } 
                else
                {
                    // Adult 
                    
                    // Vocal files are a bit special, as they take the gender of the manikin into account
                    if (fileLocation == FileLocationEnum.VocalFiles)
                    {
                        // A null gender is treated as an empty string, which leads to the Male
                        // folder.
                        if (gender==null)
                        {
                            gender = "";
                        }

                        // Only "female", in any case, selects Female. Every other value, including
                        // an empty one, selects Male.
                        if (gender.Equals("female", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The base folder is looked up without climbing and with the language
                            // switch on, so a forced locale's vocal folder is used when it exists.
                            path = System.IO.Path.Combine(this.GetPathWithoutCategory(fileLocation, false), "Adult\\Female");
                        }
                        else
                        {
                            path = System.IO.Path.Combine(this.GetPathWithoutCategory(fileLocation, false), "Adult\\Male");
                        }
                    }
                        // Not vocal files, just, well, other
                    else
                    {
                        // The base folder is looked up without climbing, so a missing location is
                        // not replaced by an ancestor before the existence check.
                        path = System.IO.Path.Combine(this.GetPathWithoutCategory(fileLocation, false), "Adult");
                    }
                }
            }
            
            if (path == "")
            {
                // The uncategorized lookup passes forceLanguage as false, so vocal files here
                // ignore ForcedLocale.
                path = this.GetPathWithoutCategory(fileLocation, stepUpIfNonExistant, false);
            }
            else
            {
                // A missing category folder falls back to the uncategorized folder. For example,
                // if "...\Trends\Infant" does not exist, the plain trend folder is returned. This
                // fallback uses the default forceLanguage, which is true.
                if (Directory.Exists(path))
                {
                    // If the category specific directory actually exists,
                    return path;
                }
                else
                {
                    // return default directory
                    return this.GetPathWithoutCategory(fileLocation, stepUpIfNonExistant);
                }
            }

            return path;
        }


        /// <summary>
        /// If IsPathRooted throws on the stored path, the entry is reset to its dependent default.
        /// A null path does not throw, and Base and CustomEventsFiles are left unchanged because
        /// their default step returns early.
        /// </summary>
        private void CheckPath(SettingsFileLocation fileLocation)
        {
            try
            {
                // Check to see if this is even a legal path
                System.IO.Path.IsPathRooted(fileLocation.Path);
            }
            catch (Exception exception)
            {
                // if not, just reset the default value
                SetDependenPathDefault(fileLocation);
            }
        }


        /// <summary>
        /// Returns the first entry matching the location, with its path anchored and expanded. For
        /// example, with Base "{Personal}\S" and a trend path "R\T", the result is the expansion of
        /// "{Personal}\S\R\T". A location that is not configurable uses the Default entry instead.
        /// </summary>
        public string GetPathWithoutCategory(FileLocationEnum fileLocation, bool stepUpIfNonExistant = true, bool forceLanguage=true)
        {
            if (!IsStandardFilesystem)
            {
                return null;
            }

            if (!ConfigurableFileLocations.Contains(fileLocation))
            {
                // For example, EventsFiles and LearningObjectivesFiles resolve to the Default
                // folder.
                fileLocation = FileLocationEnum.Default;
            }

            foreach (SettingsFileLocation location in fileLocations)
            {
                if (location.FileLocation == fileLocation)
                {
                    // May rewrite the entry's path before it is read on the next line.
                    CheckPath(location);

                    string path = location.Path;

                    if(forceLanguage && this.ForcedLocale!=null && fileLocation==FileLocationEnum.VocalFiles)
                    {
                        // The language folder is looked for below the configured vocal path, for
                        // example "Other languages\fr" when the locale is "fr-FR".
                        string otherPath = System.IO.Path.Combine(System.IO.Path.Combine(path, "Other languages"), this.ForcedLocale.TwoLetterISOLanguageName);
                        if(!System.IO.Path.IsPathRooted(otherPath) && !otherPath.StartsWith("{"))
                        {
                            // Make the path absolute
                            otherPath = this.BasePath + Path.DirectorySeparatorChar + otherPath;
                        }
                        // Expanded without climbing, so an absent language folder stays absent
                        // instead of turning into an existing parent, and the check below rejects
                        // it.
                        otherPath = ExpandPath(otherPath, false);
                        if(Directory.Exists(otherPath))
                        {
                            path = otherPath;
                        }
                    }

                    // A relative path is placed below BasePath. A "{Token}" path is left as it is,
                    // because ExpandPath resolves it.
                    if (!System.IO.Path.IsPathRooted(path) && !path.StartsWith("{"))
                    {
                        // Make the path absolute
                        path = this.BasePath + Path.DirectorySeparatorChar + path;
                    }

                    // Climbing is applied only here, on the final path.
                    return ExpandPath(path, stepUpIfNonExistant);
                }
            }

            // Reached when no entry matches, for example when the list is empty or has no Default
            // entry.
            return null;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders. Any failure is swallowed,
        /// so callers must not assume the folder exists afterwards.
        /// </summary>
        void CreateDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch(Exception exception)
            {
                // nothing to do about it, we shouldn't crash.
            }
        }

        /// <summary>
        /// An installed resource file whose copy in the user's folder differs from it.
        /// </summary>
        public class CopyConflict
        {
            /// <summary>
            /// Full path of the installed resource file.
            /// </summary>
            public string source;
            /// <summary>
            /// Full path of the user's copy, which CopyConflicts overwrites. CopyDir also uses this
            /// path to report each target only once.
            /// </summary>
            public string target;

            public CopyConflict(string source, string target)
            {
                this.source = source;
                this.target = target;
            }
        }

        /// <summary>
        /// Create the directories for the file locations if they do not already exist.
        /// Returns the installed resources that differ from the user's copies, which are kept.
        /// </summary>
        public List<CopyConflict> CreateDirectories(List<String> manikinEnums, List<String> scenarioTypeEnums)
        {
            // Returns an empty list, not null, when there is no standard filesystem.
            List<CopyConflict> conflicts = new List<CopyConflict>();
            if (!IsStandardFilesystem)
            {
                return conflicts;
            }

            // The file locations first
            foreach (SettingsFileLocation fileLocation in fileLocations)
            {
                CheckPath(fileLocation);

                string path = fileLocation.Path;

                // Resolves the path the same way as GetPathWithoutCategory, but without a
                // category, a language folder or climbing, so the exact configured folder is the
                // one created.
                if (!System.IO.Path.IsPathRooted(path) && !path.StartsWith("{"))
                {
                    // Make the path absolute
                    path = this.BasePath + Path.DirectorySeparatorChar + path;
                }

                path = ExpandPath(path, false);

                CreateDirectory(path);

                // create scenario type directory a priori to save time
                if(fileLocation.FileLocation == FileLocationEnum.ScenarioFiles)
                {
                    // Creates one subfolder per manikin name below the scenario folder. For
                    // example, "X" becomes the scenario path, a separator, and the translation of
                    // "ManikinNameEnum_X". A null list is skipped.
                    if(manikinEnums!=null)
                    {
                        foreach(String manikinEnum in manikinEnums)
                        {
                            String manikirDir = path + Path.DirectorySeparatorChar + TranslatePresentationEnum("ManikinNameEnum", manikinEnum);

                            CreateDirectory(manikirDir);
                        }
                    }
                    // The same is done for scenario types, with translation keys of the form
                    // "ScenarioTypeEnum_<value>".
                    if(scenarioTypeEnums!=null)
                    {
                        foreach(String ScenarioTypeEnum in scenarioTypeEnums)
                        {
                            String scenarioTypeDir = path + Path.DirectorySeparatorChar + TranslatePresentationEnum("ScenarioTypeEnum", ScenarioTypeEnum);

                            CreateDirectory(scenarioTypeDir);
                        }
                    }
                }
            }

            // then the resource locations
            foreach (ResourceSourceLocation rsL in ResourceSourceLocations)
            {
                String sourceBase = "";

                // No type, no gender, no age and no climbing gives the uncategorized folder,
                // resolved without the language switch, as the copy target.
                String targetPath = GetPath(rsL.targetFileLocation, null, null, false);

                // Inspect the registry to get the path specified by IA
                try
                {
                    // Returns null when the key does not exist and the empty default when the
                    // value is missing. Any exception is swallowed, which leaves sourceBase empty.
                    Object pathInRegistry = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + rsL.registryKeyGivingPath, rsL.registryValueGivingPath, "");
                    if (pathInRegistry != null)
                    {
                        sourceBase = pathInRegistry.ToString();
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // An empty sourceBase leaves a relative folder, which Directory.Exists checks
                    // against the current directory.
                    String sourceDir = System.IO.Path.Combine(sourceBase, rsL.sourceDirectory);

                    if (!Directory.Exists(sourceDir))
                    {
                        // The second place looked for the source folder is a fixed build folder
                        // next to the current directory, resolved to a full path.
                        sourceDir = System.IO.Path.GetFullPath(System.IO.Path.Combine("..\\SimPlayClientBuild", rsL.sourceDirectory));
                    }
                    if (!Directory.Exists(sourceDir))
                    {
                        sourceDir = System.IO.Path.GetFullPath(System.IO.Path.Combine("..\\SimPlayClientBuild", rsL.sourceDirectory));
                    }

                    if (Directory.Exists(sourceDir))
                    {
                        // Copies into the target and adds differing files to the shared conflicts
                        // list. An exception skips only this row, and the loop continues with the
                        // next one.
                        CopyDir(sourceDir, targetPath, rsL.sourcePattern, conflicts);
                    }
                }
                catch (Exception ex) { continue; }
            }

            return conflicts;
        }

        /// <summary>
        /// Overwrites the user's copies with the installed resources.
        /// </summary>
        public void CopyConflicts(List<CopyConflict> conflicts)
        {
            // Overwrites each target. An exception from File.Copy is not caught, so it stops the
            // loop with the earlier conflicts already copied.
            foreach (CopyConflict conflict in conflicts)
            {
                File.Copy(conflict.source, conflict.target, true);
            }
        }

        /// <summary>
        /// Copies recursively, adding only files that are absent from the target. Existing files
        /// that differ from the source are recorded in conflicts instead of being overwritten.
        /// </summary>
        protected void CopyDir(string from, string to, string filePattern, List<CopyConflict> conflicts)
        {
            string lastSubDir = Path.GetFileName(to);
            // A target folder named "cvs", in any case, is skipped together with everything below
            // it, because the return comes before the recursion.
            if (lastSubDir.Equals("cvs", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // No destination exist. Create it.
            if (!Directory.Exists(to))
            {
                Directory.CreateDirectory(to);
            }

            // Find existing files in the destination directory
            List<string> existingFiles = new List<string>();
            // The target's file names are captured before any copying, so files copied during this
            // call do not count as existing ones.
            using (IEnumerator<string> fileEnumerator = Directory.EnumerateFiles(to).GetEnumerator())
            {
                while (fileEnumerator.MoveNext())
                {
                    String fileName = fileEnumerator.Current;

                    existingFiles.Add(Path.GetFileName(fileName));
                }
            }

            // Copy all files to the new destintion
            using (IEnumerator<string> fileEnumerator = Directory.EnumerateFiles(from).GetEnumerator())
            {
                while (fileEnumerator.MoveNext())
                {
                    String currentSourceFile = fileEnumerator.Current;

                    // Files are matched by name only, not by content or timestamp.
                    if (!existingFiles.Contains(Path.GetFileName(currentSourceFile)))
                    {
                        // Only copy if the file doesn't exist in the target folder
                        if (filePattern == null || currentSourceFile.EndsWith(filePattern, StringComparison.InvariantCultureIgnoreCase))
                        {
                            File.Copy(currentSourceFile, Path.Combine(to, Path.GetFileName(currentSourceFile)), true);
                        }
                    }
                    else if (filePattern == null || currentSourceFile.EndsWith(filePattern, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A user copy that differs from the installed file is reported once, not overwritten
                        string targetFile = Path.Combine(to, Path.GetFileName(currentSourceFile));
                        // Both files are read fully and compared byte by byte. A target already
                        // listed, for example by an earlier row feeding the same folder, is not
                        // checked or added again.
                        if (!conflicts.Any(c => c.target == targetFile) && !File.ReadAllBytes(currentSourceFile).SequenceEqual(File.ReadAllBytes(targetFile)))
                        {
                            conflicts.Add(new CopyConflict(currentSourceFile, targetFile));
                        }
                    }
                }
            }

            // Copy recursively the sub directories to the new destination
            using (IEnumerator<string> fileEnumerator = Directory.EnumerateDirectories(from).GetEnumerator())
            {
                while (fileEnumerator.MoveNext())
                {
                    String currentSourceDir = fileEnumerator.Current;

                    if (currentSourceDir != "." && currentSourceDir != "..")
                    {
                        // Recurses with the same ending filter and the same conflicts list,
                        // mirroring the source folder names below the target.
                        CopyDir(currentSourceDir, Path.Combine(to, Path.GetFileName(currentSourceDir)), filePattern, conflicts);
                    }
                }
            }
        }

        public static string TranslatePresentationEnum(string enumName, string enumValue)
        {
            // The key is the enum name, an underscore and the value. For example,
            // ("ScenarioTypeEnum", "Foo") gives "ScenarioTypeEnum_Foo", translated with invariant
            // culture.
            return Translator.TranslatePresentation(enumName + "_" + enumValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The first declared name of a location. The callers' names at the end of FileLocationEnum share
        /// values with it, so ToString could give either.
        /// </summary>
        internal static string NameOf(FileLocationEnum location)
        {
            // The public static fields of an enum are its members, and the name of the first one
            // returned with an equal value is used. A value with no member, such as a cast
            // integer, makes First throw InvalidOperationException.
            return typeof(FileLocationEnum).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (FileLocationEnum)f.GetValue(null) == location).Name;
        }

        #endregion Methods
    }


    /// <summary>
    /// The aliases at the end reuse the values of earlier members, so Enum.Parse turns an alias
    /// name into the shared value, and several names can stand for one value.
    /// </summary>
    public enum FileLocationEnum
    {
        PictureFiles,
        RadiologyFiles,
        LabFiles,
        MediaFiles,
        ScenarioFiles,
        VocalFiles,
        HandlerFiles,
        TrendFiles,
        LearningObjectivesFiles,
        EquipmentCheckListFiles,
        EventsFiles,
        CustomEventsFiles,
        StandardEventsFiles,
        SoundPresetsFiles,
        MonitorLayoutFiles,
        CategoryIconFiles,

        /// <summary>
        /// Resources is the parent of most resource folders but is not configurable. Default is the
        /// fallback for locations that are not configurable. Base anchors every relative path.
        /// </summary>
        Resources,
        Default,
        Base,

        OfflinePackages,

        PhaseFiles,

        // IA
        IAProfiles,
        Patients,
        SavedSessions,

        WindowLayout,
        CtgFiles,

        ThemeFiles,
        SimStoreFiles,

        // The names 014 and 015 use for the folders above
        eUserPublic = Base,
        eSession = SavedSessions,
        eHandler = HandlerFiles,
        eTrend = TrendFiles,
        eCTG = CtgFiles,
        eScenario = ScenarioFiles,
        SCENARIOS = ScenarioFiles,
        eTheme = ThemeFiles,
        THEMES = ThemeFiles,
        eProfile = IAProfiles,
        eSettingsRoot = MonitorLayoutFiles,
        eVocalSound = VocalFiles,
        eSimStore = SimStoreFiles,
        eMisc_XRay = RadiologyFiles,
        eMisc_MediaFiles = MediaFiles,
        eMisc_LabFiles = LabFiles,
        eWindowLayout = WindowLayout,
        ePatients = Patients,
    }

    public enum FileSuffixEnum
    {
        All,
        Sound,
        Media,
        Picture,
        Document,
        Text,
        Handler,
        Trend,
        Scenario,
        LegacyScenario,
        Xml,
        MonitorLayout,
        Icons,
        OfflinePackages,

        Phase,
        IAProfiles,
        WindowLayouts,
        CtgFile,
        SavedSessions,
        PatientFiles,
        PatientActionFiles,
        Theme

    }

}
