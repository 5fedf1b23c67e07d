/*
 * Finds plugin assemblies in a machine-wide plugin folder and beside the executable, loads them by
 * reflection and wraps each exported type that implements an interface named like IPlugin into a
 * PluginPane kept in the plugins list. Load collects candidate files with shared-folder names
 * taking precedence, loads the Plugin_ files as plugins, then loads the other dlls as
 * dependencies. While a shared-folder file is being loaded, LoadPlugin attaches the
 * AssemblyResolve handler and sets _currentAssemblyFolder, and LoadFolderAssembly,
 * CurrentDomain_AssemblyResolve and LoadFolderDependencies then resolve references recursively
 * from disk. When a plugin fails to load, its name is added to the disabled list in
 * PluginConfiguration and the user gets a message box. Static helpers copy plugin files, and
 * EnsureNoPluginConflicts can rearrange the install folder through an elevated batch script that
 * restarts the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using ElteNoPublic.Tools;
using InstructorApplication.Libs;
using InstructorApplication.Properties;
using ElteNoPublic;
using NetDataLib;
using Log = ElteNoPublic.Tools.Log;
using UnifiedTools;

namespace InstructorApplication
{
    /// <summary>
    /// Holds the loaded panes; Load returns early once any pane exists, and ReloadPlugin and
    /// EnableCustomDebriefPlugin add or remove panes afterwards.
    /// </summary>
    [Serializable]
    class PluginManager
    {
        /// <summary>
        /// Panes in load order; filled only by LoadPlugin when createInstance is true, and shrunk
        /// by AddDisabledPlugin and EnableCustomDebriefPlugin.
        /// </summary>
        private List<PluginPane> plugins = new List<PluginPane>();

        /// <summary>
        /// Plugin files are named Plugin_&lt;name&gt;.dll, and the &lt;name&gt; part with prefix
        /// and extension stripped is the key used in the disabled-plugin list, e.g. Plugin_Foo.dll
        /// gives Foo.
        /// </summary>
        private const string PLUGIN_PREFIX = "Plugin_";
        private const string PLUGIN_EXTENSION = ".dll";
        private const string PLUGIN_FILTER = PLUGIN_PREFIX + "*" + PLUGIN_EXTENSION;
        /// <summary>
        /// Substring that marks satellite resource assemblies such as X.resources.dll, which the
        /// dependency pass in Load skips.
        /// </summary>
        private const string RESOURCE_FILTER = ".resources.";
        /// <summary>
        /// True only while LoadPlugin has the AssemblyResolve handler attached; keeps it from being
        /// attached twice.
        /// </summary>
        private bool _assembleResolverAdded;
        /// <summary>
        /// Folder of the file LoadPlugin is loading, used by the resolver when a request has no
        /// requesting assembly; null between loads.
        /// </summary>
        private string _currentAssemblyFolder;
        /// <summary>
        /// Load deletes these names from the folder of every dll it takes from the shared plugin
        /// folder, so LoadFolderAssembly cannot pick them up there and finds them beside the
        /// executable instead.
        /// </summary>
        private static readonly string[] RESERVED_FILES = new string[]
        {
            "NetClientLib.dll",
            "NetCommonLib.dll",
            "NetDataLib.dll",
            "NetDataLib.dll.config",
            "NetFileLib.dll",
            "NetLicenses.dll",
            "NetParamLibCS.dll",
            "NetParamLibCS.dll.config",
            "NetRpcLib.dll",
            "NetRpcLib.dll.config",
            "ZalrevelSimulatorAPI.dll",
            "ZalrevelSimulatorAPI.xml",
            "ElteNo.dll",
            "ElteNoPublic.dll",
            "FensaRel.dll",
        };
        /// <summary>
        /// Per partnered plugin, file patterns relative to the install folder;
        /// EnsureNoPluginConflicts treats the plugin as present only when each pattern matches at
        /// least one file, and then moves all matches into a subfolder of the shared plugin folder
        /// named after the key.
        /// </summary>
        private static readonly Dictionary<string, List<string>> PARTNERED_PLUGINS_THAT_NEED_SEPARATE_FOLDER = new Dictionary<string, List<string>>
        {
            {
                "SimCapture", new List<string>
                {
                    "Semver.*",
                    "Plugin_Bline*.*",
                    "Newtonsoft.Json.dll",
                    "Newtonsoft.Json.xml",
                    "Microsoft.Rest.ClientRuntime.dll",
                    "MeteorClient.dll",
                    "ZalrevelSimulatorAPI.dll",
                    "ZalrevelSimulatorAPI.xml",
                    "FontAwesome.WPF.*",
                    "BlineMedicalUiData.dll",
                    "Bline.Utilities.dll",
                    @"SimcaptureClientDlls\*.*",
                    @"BlineUtilitiesDlls\*.*"
                }
            }
        };
        /// <summary>
        /// Machine-wide plugin folder under CommonApplicationData; Load scans it recursively and
        /// EnsureNoPluginConflicts moves partnered plugin files into it.
        /// </summary>
        private static readonly string _pluginFolder = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "LLEAP", "Plugins");
        /// <summary>
        /// A second call returns early only when the first produced at least one pane, so a call
        /// that loaded nothing can be retried.
        /// </summary>
        public void Load() {
            if (this.plugins.Count > 0) {
                return;
            }

            string baseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Keyed by bare file name, so a dll seen first hides any later file with the same
            // name, whatever its folder.
            Dictionary<string, bool> knownFiles = new Dictionary<string, bool>();
            List<string> pluginFiles = new List<string>();

            if (Directory.Exists(_pluginFolder)) {
                Log.Info("Found separate plugin folder");
                // Takes every dll here, not only Plugin_ ones, so plugin-private dependencies get
                // loaded by the second pass below.
                foreach (string file in Directory.GetFiles(_pluginFolder, "*" + PLUGIN_EXTENSION, SearchOption.AllDirectories).ToList()) {
                    if (!knownFiles.ContainsKey(Path.GetFileName(file))) {
                        pluginFiles.Add(file);
                        knownFiles[Path.GetFileName(file)] = true;

                        // Reserved files must never be loaded from a plugin folder
                        string folder = Path.GetDirectoryName(file);
                        // Runs for each new dll, so a folder holding several dlls is checked again
                        // each time; File.Exists makes the repeats find nothing to delete.
                        foreach (string reservedFile in RESERVED_FILES) {
                            string reservedPath = Path.Combine(folder, reservedFile);
                            if (File.Exists(reservedPath)) {
                                File.Delete(reservedPath);
                                Log.Info("Removed reserved file " + reservedFile + " from plugin folder " + folder);
                            }
                        }
                    }
                }
            }

            // Plugins besides executing assembly
            foreach (string file in Directory.GetFiles(baseFolder, PLUGIN_FILTER).ToList()) {
                // Only Plugin_*.dll here, skipped when the same file name already came from the
                // shared folder, so the shared copy wins.
                if (!knownFiles.ContainsKey(Path.GetFileName(file))) {
                    pluginFiles.Add(file);
                    knownFiles[Path.GetFileName(file)] = true;
                }
            }

            foreach (string file in pluginFiles) {
                try {
                    string pluginFileName = Path.GetFileNameWithoutExtension(file);
                    // Non-plugin dlls from the shared folder are left for the dependency pass
                    // below.
                    if (IsPluginFilename(pluginFileName)) {
                        Log.Info("Loading plugin from " + file);
                        // Strips the prefix to get the configuration key, e.g. Plugin_Foo becomes
                        // Foo.
                        pluginFileName = pluginFileName.Substring(PLUGIN_PREFIX.Length);
                        if (PluginConfiguration.Get().DisabledPlugins.Contains(pluginFileName)) {
                            // A disabled plugin is skipped before its assembly loads, though its
                            // non-plugin dlls in the shared folder are still loaded by the
                            // dependency pass.
                            Log.Info("Plugin is disabled: " + pluginFileName);
                            continue;
                        }
                        // allowFailure false makes LoadPlugin itself disable the plugin and show a
                        // message when the assembly cannot be loaded; exceptions it throws land in
                        // the catch below.
                        LoadPlugin(file, pluginFileName, false, true);
                    }
                } catch (Exception ex) {
                    Log.Info("Error loading plugin, add it to disabled plugins");
                    Log.Info(ex.ToString());
                    if (ex.InnerException != null) {
                        Log.Info(ex.ToString());
                    }
                    // Recomputed because the failure may have come before the name was stripped;
                    // if this throws, AddDisabledPlugin is skipped and the message box shows an
                    // empty name.
                    string pluginName = "";
                    try {
                        pluginName = Path.GetFileNameWithoutExtension(file);
                        if (IsPluginFilename(pluginName)) {
                            pluginName = pluginName.Substring(PLUGIN_PREFIX.Length);
                        }
                        PluginConfiguration.Get().AddDisabledPlugin(pluginName);
                    } catch { }
                    // Notify user, that plugin not loaded
                    MessageBox.Show(string.Format(Properties.Resources.Error_PluginLoadFailTextFormat, pluginName),
                                      string.Format(Properties.Resources.Error_PluginLoadFailFormat, pluginName), MessageBoxButton.OK);
                }
            }

            // Load dependencies
            foreach (string file in pluginFiles) {
                try {
                    string pluginFileName = Path.GetFileName(file);
                    // A dependency is loaded only when it is not a Plugin_ file, no file of the
                    // same name sits beside the executable, and it is not a satellite resource
                    // assembly.
                    if (!IsPluginFilename(pluginFileName) &&
                        !File.Exists(Path.Combine(baseFolder, Path.GetFileName(file))) &&
                        file.IndexOf(RESOURCE_FILTER, StringComparison.InvariantCultureIgnoreCase) < 0) {
                        Log.Info("Try loading non-plugin from " + file);
                        try {
                            // allowFailure true and createInstance false: the assembly is only
                            // brought into the domain, nothing is instantiated, and a failure is
                            // just logged.
                            this.LoadPlugin(file, pluginFileName, true, false);
                        } catch (Exception e) {
                            Log.Error(e, "Error loading dll");
                        }
                    }
                } catch (Exception e) {
                    Log.Info(e, "Error loading plugin");
                }
            }

            // Debug log all loaded assemblies.
            Log.Info("Assemblies loaded:");
            foreach (var item in AppDomain.CurrentDomain.GetAssemblies()) {
                // Dynamic assemblies have no code base, so an empty folder is logged for them.
                Log.Info(item.FullName + " from " + (item.IsDynamic ? "" : Path.GetDirectoryName(item.CodeBase)));
            }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<PluginPane> Plugins {
            get {
                return this.plugins;
            }
        }

        /// <summary>
        /// Matches a pane by its content or its wrapper, records the pane's ContentId as disabled
        /// and drops it; iterating a ToList copy lets Remove run inside the loop.
        /// </summary>
        public void AddDisabledPlugin(IPlugin plugin) {
            foreach (PluginPane pane in this.plugins.ToList()) {
                if (pane.Content == plugin || pane.Plugin == plugin) {
                    PluginConfiguration.Get().AddDisabledPlugin(pane.ContentId);

                    plugins.Remove(pane);
                }
            }
        }

        /// <summary>
        /// Searches only the executable's folder, not the shared plugin folder, and returns the
        /// full path or null; the name comparison is case-sensitive although the prefix test is
        /// not.
        /// </summary>
        public string FindPlugin(string pluginName) {
            var files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PLUGIN_FILTER).ToList();
            foreach (var file in files) {
                string pluginFileName = Path.GetFileNameWithoutExtension(file);
                if (IsPluginFilename(pluginFileName)) {
                    pluginFileName = pluginFileName.Substring(PLUGIN_PREFIX.Length);
                }
                if (pluginFileName == pluginName) {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads one assembly and, when createInstance is true, wraps each exported type with an
        /// interface named IPlugin in a PluginPane; allowFailure false turns a load failure into a
        /// disabled plugin plus message box instead of a log line.
        /// </summary>
        private void LoadPlugin(string path, string pluginName, bool allowFailure = true, bool createInstance = true) {
            // The resolver is attached only for files under the shared plugin folder and is
            // detached again at the end of this method.
            if (path.Contains(_pluginFolder) && !_assembleResolverAdded) {
                // Added event handler for plugins are in custom subfolder.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                _assembleResolverAdded = true;
            }

            try {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                string version = info.ProductVersion;
                version = info.FileVersion;
                string company = info.CompanyName;
            } catch { }

            // Set before loading so the resolver can fall back to this folder while the load pulls
            // in missing references.
            _currentAssemblyFolder = Path.GetDirectoryName(path);
            // The search is recursive under the plugin's folder and falls back to the executable's
            // folder.
            Assembly assembly = LoadFolderAssembly(Path.GetFileName(path), Path.GetDirectoryName(path), null, allowFailure);
            if (assembly == null) {
                if (allowFailure) {
                    Log.Info("Unable to load plugin dll : " + path);
                    return;
                }
                Log.Info("Unable to load plugin dll : " + path);
                PluginConfiguration.Get().AddDisabledPlugin(pluginName);
                // Notify user, that plugin not loaded
                MessageBox.Show(string.Format(Properties.Resources.Error_PluginLoadFailTextFormat, pluginName),
                                  string.Format(Properties.Resources.Error_PluginLoadFailFormat, pluginName), MessageBoxButton.OK);
                return;
            }

            Type[] types = null;
            // GetExportedTypes can throw when a referenced assembly is missing; then no pane is
            // created, but the assembly stays loaded.
            try {
                types = assembly.GetExportedTypes();
            } catch {
                Log.Info("Unable to get exported types for : " + pluginName);
            }
            if (types != null) {
                foreach (Type type in types) {
                    bool isValid = false;
                    Type[] intfc = type.GetInterfaces();
                    // Matched by simple interface name rather than type identity, so a plugin
                    // built against another copy of the interface's assembly still qualifies; such
                    // an instance is reached only through PluginWrapper's reflection calls.
                    var searchName = typeof(IPlugin).Name;
                    foreach (Type inf in intfc) {
                        if (inf.Name.ToString() == searchName) {
                            isValid = true;
                            break;
                        }
                    }
                    if (isValid && createInstance) {
                        // Needs a public parameterless constructor; an exception here propagates
                        // to the caller's catch, after panes for earlier types of the same
                        // assembly have already been added.
                        var plugin = assembly.CreateInstance(type.ToString());
                        this.plugins.Add(new PluginPane(
                            new PluginWrapper(plugin, pluginName, this.OnException),
                            pluginName));
                    }
                }
            }
            // Cleared and detached so later, unrelated resolve requests are not served from this
            // plugin's folder.
            _currentAssemblyFolder = null;
            if (_assembleResolverAdded) {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                _assembleResolverAdded = false;
            }
        }

        /// <summary>
        /// Reuses an already loaded assembly with the exact full name, otherwise searches a folder
        /// for &lt;simple name&gt;.dll; LoadFolderDependencies also calls it directly for every
        /// reference.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            AppDomain senderAppDomain = sender as AppDomain;

            // Ignore xml serializer assemblies that are compiled for each build and not placed on disk.
            if (args.Name.Contains("XmlSerializers")) {
                return null;
            }

            // Exact full-name match, so a loaded copy with another version or token is not reused.
            Assembly loadedDependency = senderAppDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);

            if (loadedDependency != null) {
                return loadedDependency;
            }

            string missingDependency = args.Name.Split(',')[0] + PLUGIN_EXTENSION.ToLower();
            // Search folder order: the requesting assembly's folder, then the folder of the plugin
            // being loaded, then the entry assembly's folder.
            string loadPath = args.RequestingAssembly != null ? Path.GetDirectoryName(args.RequestingAssembly.Location)
                : _currentAssemblyFolder != null ? _currentAssemblyFolder
                : Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Passing the full name lets LoadFolderAssembly choose among several same-named files
            // by token and version.
            return LoadFolderAssembly(missingDependency, loadPath, args.Name);
        }

        /// <summary>
        /// Loads the chosen file with LoadFrom and then resolves its references; returns null when
        /// nothing is found or any step throws, including a failure while loading dependencies.
        /// </summary>
        private Assembly LoadFolderAssembly(string filename, string curLoadPath, string assemblyName = null, bool allowFailure = false) {
            string[] paths = Directory.GetFiles(curLoadPath, Path.GetFileName(filename), SearchOption.AllDirectories);
            // Not found under the load folder: look beside the executing assembly, top level only.
            if (paths.Length == 0) {
                paths = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileName(filename), SearchOption.TopDirectoryOnly);
            }
            try {
                if (paths.Length == 0) {
                    Log.Info("Unable to load plugin dependency: " + filename);
                    return null;
                } else if (paths.Length > 1) {
                    if (assemblyName != null) {
                        string assemblyKey = assemblyName.Split(',')[3].Split('=')[1];
                        string assemblyVersion = assemblyName.Split(',')[1].Split('=')[1];
                        // Shortest paths first, so among valid candidates the one nearest the
                        // search root wins.
                        foreach (var path in paths.OrderBy(o => o.Length)) {
                            // The candidate's token bytes become lowercase hex without dashes to
                            // match the form of the token in the name.
                            if (BitConverter.ToString(AssemblyName.GetAssemblyName(path).GetPublicKeyToken()).Replace("-", string.Empty).ToLower() == assemblyKey) {
                                // If the path contains the specific version in its path, return that.
                                if (assemblyVersion == "neutral" || path.Contains("\\" + assemblyVersion + "\\")) {
                                    var assembly = Assembly.LoadFrom(path);
                                    Log.Info(string.Format("Plugin AssemblyResolve, specific,  found: {0} in {1}", assembly, path));
                                    LoadFolderDependencies(assembly);
                                    return assembly;
                                }
                            }
                        }
                    }

                    // No candidate passed the token and version test: take the first path in the
                    // order GetFiles returned.
                    string file = paths[0];
                    var plugin = Assembly.LoadFrom(file);
                    Log.Info(string.Format("Plugin AssemblyResolve exact NOT found, just grab one: {0} from {1}", plugin, file));
                    LoadFolderDependencies(plugin);
                    return plugin;
                } else {
                    string file = paths[0];
                    Assembly mainAssembly = Assembly.LoadFrom(file);
                    Log.Info(string.Format("Plugin AssemblyResolve found: {0} in {1}", mainAssembly, file));
                    LoadFolderDependencies(mainAssembly);
                    return mainAssembly;
                }
            } catch (Exception e) {
                // With allowFailure the error is not logged; the caller decides how to report the
                // null.
                if (!allowFailure) {
                    Log.Info(e, "Error loading assembly");
                }
                return null;
            }
        }

        /// <summary>
        /// Resolves each reference of a just-loaded assembly through the resolver, which recurses
        /// through LoadFolderAssembly; a reference already in the domain returns at once, which
        /// ends the recursion. If nothing is found on disk, Assembly.Load uses default binding and
        /// throws if that fails as well.
        /// </summary>
        private void LoadFolderDependencies(Assembly assembly) {
            foreach (AssemblyName a in assembly.GetReferencedAssemblies()) {
                var loadedAssembly = CurrentDomain_AssemblyResolve(AppDomain.CurrentDomain, new ResolveEventArgs(a.FullName, assembly));
                if (loadedAssembly == null) {
                    Log.Info("Loaded from standard location instead");
                    // Load from standard location
                    Assembly.Load(a);
                }
            }
        }

        /// <summary>
        /// Every PluginWrapper gets this as its exception callback; the outer catch keeps a failing
        /// log or message box from escaping into the plugin call.
        /// </summary>
        protected void OnException(PluginWrapper plugin, Exception ex) {
            try {
                var pluginName = plugin.Name;
                Log.Info(string.Format(Properties.Resources.Error_PluginRunFailTextFormat, pluginName));
                Log.Info(ex.ToString());
                Log.Info(ex.StackTrace);
                MessageBox.Show(string.Format(Properties.Resources.Error_PluginRunFailTextFormat, pluginName),
                                  string.Format(Properties.Resources.Error_PluginRunFailFormat, pluginName), MessageBoxButton.OK);
            } catch { }
        }

        /// <summary>
        /// Accepts Foo, Plugin_Foo or Plugin_Foo.dll, normalises to Foo and looks it up beside the
        /// executable; returns true whenever LoadPlugin does not throw, and the name then leaves
        /// the disabled list.
        /// </summary>
        public bool ReloadPlugin(string pluginName) {
            Log.Info("Reload plugin " + pluginName);
            if (pluginName.EndsWith(PLUGIN_EXTENSION, StringComparison.InvariantCultureIgnoreCase)) {
                pluginName = pluginName.Substring(0, pluginName.LastIndexOf(PLUGIN_EXTENSION));
            }
            if (pluginName.StartsWith(PLUGIN_PREFIX, StringComparison.InvariantCultureIgnoreCase)) {
                pluginName = pluginName.Substring(PLUGIN_PREFIX.Length);
            }

            string pluginPath = FindPlugin(pluginName);
            if (pluginPath == null) {
                return false;
            }
            try {
                // Default arguments: a file that cannot be loaded only logs here, and any existing
                // pane for the same plugin is left in place.
                this.LoadPlugin(pluginPath, pluginName);
                // remove from disabled list.
                Log.Info("Remove plugin from disable list");
                PluginConfiguration.Get().RemoveDisabledPlugin(pluginName);
                return true;
            } catch (Exception e) {
                try {
                    Log.Info("Failed to load plugin");
                    Log.Info(e.ToString());
                    if (e.InnerException != null) {
                        Log.Info(e.ToString());
                    }
                    PluginConfiguration.Get().AddDisabledPlugin(pluginName);
                    // Notify user, that plugin not loaded
                    MessageBox.Show(string.Format(Properties.Resources.Error_PluginLoadFailTextFormat, pluginName),
                                      string.Format(Properties.Resources.Error_PluginLoadFailFormat, pluginName), MessageBoxButton.OK);
                    // This path also reports through ClientWarningManager, unlike the failure path
                    // in Load.
                    ClientWarningManager.get().reportTrace(string.Format(Properties.Resources.Error_PluginLoadFailTextFormat, pluginName));
                    ClientWarningManager.get().reportTrace(e.ToString());
                    ClientWarningManager.get().reportTrace(e.StackTrace);
                } catch { }
            }
            return false;
        }

        /// <summary>
        /// Overwrites each Plugin_*.dll in the target folder, then the one extra dll named below;
        /// each copy failure goes to the console and the rest continue.
        /// </summary>
        public static void CopyPlugins(string from, string to) {
            foreach (string file in Directory.GetFiles(from, PLUGIN_FILTER)) {
                try {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                } catch (Exception e) {
                    Console.WriteLine(e);
                }
            }
            try // ZalrevelSimulatorAPI.dll could be locked, hence try/catch
            {
                string file = Path.Combine(from, "ZalrevelSimulatorAPI.dll");
                if (File.Exists(file)) {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                }
            } catch (Exception e) {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Disabling removes only the first pane whose ContentId starts with name (Foo also matches
        /// FooBar), records it as disabled, closes its plugin and returns true, or false if none
        /// matches. Enabling returns false when a matching pane exists, else calls ReloadPlugin and
        /// returns true whatever it returns.
        /// </summary>
        public bool EnableCustomDebriefPlugin(string name, bool enable) {
            if (!enable) {
                List<PluginPane> panesToRemove = new List<PluginPane>();
                foreach (PluginPane pane in this.plugins) {
                    if (pane.ContentId != null && pane.ContentId.StartsWith(name)) {
                        panesToRemove.Add(pane);
                        break;
                    }
                }

                foreach (PluginPane pane in panesToRemove) {
                    PluginConfiguration.Get().AddDisabledPlugin(pane.ContentId);
                    if (this.plugins.Contains(pane)) {
                        this.plugins.Remove(pane);
                    }
                    pane.Plugin.PrepareToClose();
                    pane.Plugin = null;
                    // Forces a collection after the wrapper reference is cleared; the assembly
                    // itself stays loaded in the domain.
                    GC.Collect();
                    return true;
                }
            } else {
                foreach (PluginPane pane in this.plugins) {
                    if (pane.ContentId != null && pane.ContentId.StartsWith(name)) {
                        return false;
                    }
                }
                this.ReloadPlugin(name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests only the file-name part, case-insensitively, so bare names and full paths both
        /// work, e.g. "plugin_x" passes.
        /// </summary>
        private bool IsPluginFilename(string filePath) {
            return Path.GetFileName(filePath).StartsWith(PLUGIN_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Decides whether the install folder needs rearranging and, if so, prompts the user,
        /// writes a batch script that moves files and restarts the application, runs it elevated
        /// and exits; any exception is swallowed so startup continues.
        /// </summary>
        public static void EnsureNoPluginConflicts() {
            try {
                string installationFolder;
                // All partnered-plugin searches below are rooted at the InstructorApplication
                // subfolder of this installation path.
                installationFolder = Path.Combine(InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.InstallationLlead).InstallPath, "InstructorApplication");

                // Each key is a dll whose original is kept under the mapped name; the loops also
                // handle a null value by deleting instead of restoring, though both entries here
                // have one.
                Dictionary<string, string> replacements = new Dictionary<string, string> {
                    { "Newtonsoft.Json.dll", "Newtonsoft.Json.org.dll" },
                    { "ZalrevelSimulatorAPI.dll", "ZalrevelSimulatorAPI.org.dll" },
                };

                bool needSDKDllFilesReplaced = false;

                // The flag becomes true when a backup exists and either the original is missing or
                // their file versions differ; these names are resolved against the current working
                // directory.
                foreach (string file in replacements.Keys) {
                    string replacementFile = replacements[file];
                    if (File.Exists(file)) // Should only ever the case when ZalrevelSimulatorAPI.dll and/or Newtonsoft.Json.dll were both still only in the LLEAP root but not yet backed up
                    {
                        if (replacementFile == null || File.Exists(replacementFile)) // One of the dlls have already done backup/replace, we should replace the rest
                        {
                            if (replacementFile == null) {
                                needSDKDllFilesReplaced = true;
                                break;
                            }
                            // Add a check to ensure if the versions are different
                            Version source = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileVersion);
                            if (Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(replacementFile).FileVersion) != source) {
                                // There are different dlls of same name in different folders
                                needSDKDllFilesReplaced = true;
                                break;
                            }

                            continue;
                        }
                    }

                    if (replacementFile != null &&
                        File.Exists(replacementFile)) // The dll was backed up but never replaced
                    {
                        needSDKDllFilesReplaced = true;
                        break;
                    }
                }

                // A partnered plugin counts as still in the install folder only when each pattern
                // matches a file somewhere below it; the first pattern with no match ends the
                // count short.
                foreach (var partneredPlugin in PARTNERED_PLUGINS_THAT_NEED_SEPARATE_FOLDER.Keys) {
                    List<string> filePaths = PARTNERED_PLUGINS_THAT_NEED_SEPARATE_FOLDER[partneredPlugin];
                    int found = 0;
                    foreach (string filePath in filePaths) {
                        if (Directory.GetFiles(installationFolder, filePath, SearchOption.AllDirectories).Length == 0) {
                            break;
                        }
                        found++;
                    }

                    if (found == filePaths.Count) {
                        needSDKDllFilesReplaced = true;
                    }
                }

                if (needSDKDllFilesReplaced) {
                    // Invoke runs the prompt on the UI thread and blocks until it returns; the
                    // shown blank window acts as the message box owner.
                    Application.Current.Dispatcher.Invoke(() => {
                        var window = new Window();
                        window.Show();
                        if (MessageBox.Show(window, Properties.Resources.SDK_DLL_CONFLICT_NeedElevation, Properties.Resources.SDK_DLL_CONFLICT_NeedElevation_Title, MessageBoxButton.OK) == MessageBoxResult.OK) {
                            StringBuilder fileContent = new StringBuilder();
                            // The script starts in the entry assembly's folder.
                            fileContent.Append("cd \"");
                            fileContent.Append(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                            fileContent.AppendLine("\"");

                            // Time for LLEAP to shut down.
                            fileContent.AppendLine("timeout /t 2");

                            foreach (var partneredPlugin in PARTNERED_PLUGINS_THAT_NEED_SEPARATE_FOLDER.Keys) {
                                List<string> filePaths = PARTNERED_PLUGINS_THAT_NEED_SEPARATE_FOLDER[partneredPlugin];
                                int found = 0;
                                // Repeats the detection above while collecting every matched path,
                                // so exactly those files are moved.
                                var everything = new List<string>();
                                foreach (string filePath in filePaths) {
                                    var folder = Directory.GetFiles(installationFolder, filePath, SearchOption.AllDirectories);
                                    everything.AddRange(folder);
                                    if (folder.Length == 0) {
                                        break;
                                    }
                                    found++;
                                }

                                if (found == filePaths.Count) {
                                    string pluginFolder = Path.Combine(_pluginFolder, partneredPlugin);
                                    if (!Directory.Exists(pluginFolder)) {
                                        Directory.CreateDirectory(pluginFolder);
                                    }

                                    foreach (var file in everything) {
                                        try {
                                            // The path relative to the install folder keeps the
                                            // layout inside the plugin subfolder, e.g.
                                            // <install>\Sub\a.dll goes to
                                            // <pluginFolder>\Sub\a.dll.
                                            var relativePath = file.Substring(installationFolder.Length + 1);
                                            var destinationPath = Path.Combine(pluginFolder, relativePath);
                                            var parent = Path.GetDirectoryName(destinationPath);
                                            if (!File.Exists(destinationPath)) {
                                                // move into plugin folder
                                                fileContent.AppendLine("md \"" + parent + "\" ");
                                                // md on an existing folder only prints an error and
                                                // the script goes on; move /Y overwrites without
                                                // prompting.
                                                fileContent.AppendLine("move /Y \"" + file + "\" \"" + destinationPath + "\" ");
                                            } else  // Should not happen if all previous plugins have been moved into the correct subfolder
                                            {
                                                fileContent.AppendLine("del /Q \"" + file + "\" "); // cleaning up older (and newer) versions wrongly placed
                                            }
                                        } catch (Exception) {
                                            // failures are simply ignored
                                        }
                                    }

                                    // json.net is special since the plugin needs the one distributed with its client dlls
                                    var sourceJson = Path.Combine(installationFolder, "SimcaptureClientDlls", "Newtonsoft.Json.dll");
                                    var destinationJson = Path.Combine(pluginFolder, "SimcaptureClientDlls", "Newtonsoft.Json.dll");
                                    // Tested on the install-folder copy, which the move lines
                                    // above relocate into the plugin subfolder before this script
                                    // line runs.
                                    if (File.Exists(sourceJson))
                                    {
                                        // The copy runs after the moves, so its source is the
                                        // moved file, placed again at the plugin folder's top
                                        // level, with /y overwriting any copy there.
                                        fileContent.AppendLine("copy \"" + destinationJson + "\" \"" + Path.Combine(pluginFolder, "Newtonsoft.Json.dll") + "\" /y");
                                    }
                                }
                            }

                            // Restores each original dll from its backup, or deletes it for a null
                            // mapping, all within the install folder.
                            foreach (string majorFilesToReplace in replacements.Keys) {
                                string file = Path.Combine(installationFolder, majorFilesToReplace);
                                if (replacements[majorFilesToReplace] == null) {
                                    fileContent.Append("del \"");
                                    fileContent.Append(file);
                                    fileContent.Append("\" ");
                                    fileContent.AppendLine(" /q");
                                } else {
                                    string replacementFile = Path.Combine(installationFolder, replacements[majorFilesToReplace]);
                                    fileContent.Append("copy \"");
                                    fileContent.Append(replacementFile);
                                    fileContent.Append("\" \"");
                                    fileContent.Append(file);
                                    fileContent.AppendLine("\" /y");
                                }
                            }

                            // call starts the application again once the file operations are done.
                            fileContent.Append("call ");
                            fileContent.Append("\""); fileContent.Append(Assembly.GetEntryAssembly().Location); fileContent.AppendLine("\"");

                            // A new random temp subfolder plus FileMode.CreateNew gives a fresh
                            // file; UTF-8 without a BOM keeps cmd from reading stray bytes before
                            // the first command.
                            string batchFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                            Directory.CreateDirectory(batchFolder);
                            string batchFilePath = Path.Combine(batchFolder, "sdkUpgrade.bat");
                            using (var stream = new FileStream(batchFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                            using (var writer = new StreamWriter(stream, new UTF8Encoding(false))) {
                                writer.Write(fileContent.ToString());
                            }

                            ProcessStartInfo proc = new ProcessStartInfo();
                            proc.UseShellExecute = true;
                            proc.FileName = batchFilePath;
                            // The runas verb with UseShellExecute asks for elevation; if the user
                            // declines, Process.Start throws, the outer catch swallows it and the
                            // application keeps running.
                            proc.Verb = "runas";
                            proc.CreateNoWindow = true;
                            proc.WindowStyle = ProcessWindowStyle.Hidden;
                            Process.Start(proc);
                            // Exits at once so the script's two-second wait lets this process's
                            // files be released before they are moved.
                            Environment.Exit(0);
                        }
                    });
                }
            } catch (Exception) {
            }
        }
    }
}
