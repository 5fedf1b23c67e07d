using ElteNoPublic.Tools;
using NetDataLib;
using Log = ElteNoPublic.Tools.Log;
using NetRpcLib.Wcf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace InstructorApplication
{
    class LayoutManager
    {
        enum LayoutType
        {
            User,
            Last,
            Factory,
            BackToLast
        }

        enum LayoutFileResult
        {
            FileLoaded,
            FileMissing,
            FileCorrupt,
            FileSaveFailed
        }

        private ILayoutManagerParent parent;
        private bool _layoutLoadedFromScenario;

        private const string EmptyName = "empty";
        private const string FactoryLayoutLocation = @"Resources\Layouts";
        private const string Ext = "layout.xml";
        private const string Separator = ".";

        //The names of windows that may or may not be available. If they are missing in the XML:
        //1) they are disabled
        //2) they loaded last, and placed back into the docking manager
        //3) the wrapper-node (parent node with children), if empty, is then removed
        //4) finally, it is removed from the docking manager (it was not active, so it should be hidden)
        //(the wrapper nodes were restored in the XML, so when you open the layout you get the same structure as the RT layout had)
        private List<string> lookupList = new List<string>() { "Convulsions", "Fluids", "CirculationFluids", "CirculationBleeding"};

        public LayoutManager(ILayoutManagerParent parent)
        {
            this.parent = parent;
        }

        static public string GetPath(bool factory)
        {
            return GetPath(factory ? LayoutType.Factory : LayoutType.User);
        }

        static private string GetPath(LayoutType type)
        {
            if (type == LayoutType.Factory)
                return ObsaVex.FolderManager.Get().GetAbsolutePath(FactoryLayoutLocation);

            return ObsaVex.FolderManager.Get().GetUserWindowLayoutsDirectory();
        }

        public IEnumerable<LayoutItem> ListUserLayouts()
        {
            var cat = parent.GetLayoutCategories().ToList();
            cat.Insert(0, "*");
            var catName = string.Join(Separator, cat);
            var name = GetLayoutName(catName, LayoutType.User);

            var path = GetPath(LayoutType.User);

            return Directory.GetFiles(path, name, SearchOption.TopDirectoryOnly).Select(x =>
            {
                var layoutName = x.Substring(0, x.Length - name.Length + 1); //User layouts are stored by category
                layoutName = layoutName.Substring(path.Length + 1, layoutName.Length - path.Length - 1); //remove path and separator, result will be cat.name
                return new LayoutItem(this, layoutName);
            } );
        }

        static private string GetLayoutName(string name, LayoutType type)
        {
            Debug.Assert(type != LayoutType.Factory); //assume handled separately
            Debug.Assert(!name.Contains(" ")); //no spaces allowed in a file name
            return (type == LayoutType.BackToLast) ? name + Separator + LayoutType.Last.ToString().ToLower() + Ext : name + Separator + type.ToString().ToLower() + Ext;
        }

        static private string GetLayoutPath(string name, LayoutType type)
        {
            return GetPath(type) + "\\" + GetLayoutName(name, type);
        }

        static private DockingManager DockingManager
        {
            get
            {
                if (Application.Current == null)
                {
                    return null;
                }
                if (Application.Current.MainWindow == null)
                {
                    return null;
                }

                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                Debug.Assert(mainWindow != null); //we only support mainwindow.
                return mainWindow.DockingManager;
            }
        }

        LayoutContent GetLayoutContent(IEnumerable<ILayoutElement> aEle, string aWindowId)
        {
            LayoutContent lc = null;

#if DEBUG
            Trace.WriteLine("aWindowId: " + aWindowId + " elements:");
#endif

            foreach (ILayoutElement element in aEle)
            {
#if DEBUG
                Trace.WriteLine("aWindowId:" + aWindowId + "element.ToString:" + element.ToString() + "element.ToString:" + element.ToString());
#endif

#if DEBUG
                Trace.WriteLine("element.ToString:" + element.ToString() + "element is LayoutContent: " + (element is LayoutContent));
                if (element.ToString() == aWindowId)
                   Trace.WriteLine("element.ToString:" + element.ToString() + "element is LayoutContent: " + (element is LayoutContent));
#endif

                if (element is LayoutContent)
                {
                    lc = element as LayoutContent;
                    if (aWindowId.Equals(lc.Title)) //first non anchorable so this must be it
                        return lc;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the layout that has matching ContentId
        /// </summary>
        LayoutContent GetLayoutContentByContentID(IEnumerable<ILayoutElement> aEle, string aContentID)
        {
            LayoutContent lc = null;

            foreach (ILayoutElement element in aEle)
            {
                // From LayoutContent base (LayoutAnchorable is based on LayoutContent)
                if (element is LayoutContent)
                {
                    lc = element as LayoutContent;
                    if (aContentID.Equals(lc.ContentId)) //first non anchorable so this must be it
                        return lc;
                }
            }
            return null;
        }

        public void SetPaneProperties(string aWindowId,
                                                        SetWindowPropertyEnum aVisible,
                                                         SetWindowPropertyEnum aFloating,
                                                         SetWindowPropertyEnum aActive,
                                                         SetWindowPropertyEnum aEnabled,
                                                         SetWindowPropertyEnum aSelected)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {

                if (DockingManager == null)
                {
                    return;
                }

                IEnumerable<ILayoutElement> elements = DockingManager.Layout.Descendents();
                LayoutContent foundLayout = GetLayoutContent( elements, aWindowId);

                if (foundLayout != null)
                {
#if DEBUG
                    Trace.WriteLine("Found window for aWindowId:" + aWindowId);
#endif

                    bool layoutIn = Global.MainWindowLib.AllowLayout;
                    Global.MainWindowLib.AllowLayout = true;
                    //
                    // Visible/hidden property
                    //
                    if (foundLayout is LayoutAnchorable)
                    {
                        LayoutAnchorable anchorableLayout = foundLayout as LayoutAnchorable;
                        switch (aVisible)
                        {
                            case SetWindowPropertyEnum.NOT_HANDLED:
                                break;
                            case SetWindowPropertyEnum.FALSE:
                                if (anchorableLayout.IsVisible)
                                    anchorableLayout.IsVisible = false;
                                break;
                            case SetWindowPropertyEnum.TRUE:
                                if (!anchorableLayout.IsVisible)
                                    anchorableLayout.IsVisible = true;
                                break;
                            case SetWindowPropertyEnum.HIDE:
                                anchorableLayout.IsVisible = false;
                                break;
                            case SetWindowPropertyEnum.SHOW:
                                anchorableLayout.IsVisible = true;
                                break;
                            case SetWindowPropertyEnum.TOGGLE:
                                anchorableLayout.IsVisible = !anchorableLayout.IsVisible;
                                break;
                            default:
                                Debug.WriteLine("LayoutManager.SetPaneProperties: Unhandled SetWindowPropertyEnum: " + aVisible.ToString());
                                break;
                        }
                    }
                    //
                    // Floating property
                    //
                    switch (aFloating)
                    {
                        case SetWindowPropertyEnum.FALSE:
                            if (foundLayout.IsFloating)
                                foundLayout.Dock();
                            break;
                        case SetWindowPropertyEnum.TRUE:
                            if (!foundLayout.IsFloating)
                                foundLayout.Float();
                            break;
                        case SetWindowPropertyEnum.HIDE:
                            foundLayout.Dock();
                            break;
                        case SetWindowPropertyEnum.SHOW:
                            foundLayout.Float();
                            break;
                        case SetWindowPropertyEnum.TOGGLE:
                            if (foundLayout.IsFloating)
                                foundLayout.Dock();
                            else
                                foundLayout.Float();
                            break;
                    }
                    //
                    // Active property
                    //
                    switch (aActive)
                    {
                        case SetWindowPropertyEnum.FALSE:
                            if (foundLayout.IsActive)
                                foundLayout.IsActive = false;
                            break;
                        case SetWindowPropertyEnum.TRUE:
                            if (!foundLayout.IsActive)
                                foundLayout.IsActive = true;
                            break;
                        case SetWindowPropertyEnum.HIDE:
                            foundLayout.IsActive = false;
                            break;
                        case SetWindowPropertyEnum.SHOW:
                            foundLayout.IsActive = true;
                            break;
                        case SetWindowPropertyEnum.TOGGLE:
                            foundLayout.IsActive = !foundLayout.IsActive;
                            break;
                    }
                    //
                    // Selected property
                    //
                    switch (aSelected)
                    {
                        case SetWindowPropertyEnum.FALSE:
                            if (foundLayout.IsSelected)
                                foundLayout.IsSelected = false;
                            break;
                        case SetWindowPropertyEnum.TRUE:
                            if (!foundLayout.IsSelected)
                                foundLayout.IsSelected = true;
                            break;
                        case SetWindowPropertyEnum.HIDE:
                            foundLayout.IsSelected = false;
                            break;
                        case SetWindowPropertyEnum.SHOW:
                            foundLayout.IsSelected = true;
                            break;
                        case SetWindowPropertyEnum.TOGGLE:
                            foundLayout.IsSelected = !foundLayout.IsSelected;
                            break;
                    }
                    Global.MainWindowLib.AllowLayout = layoutIn;
                }
            }));
        }


        public void SetPanesLayout(string aXmlFile)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                FindAndLoadLayout(aXmlFile);
            }));
        }

        private bool LoadFileRaw(string name)
        {
            if (DockingManager == null)
                return false;

            foreach (PaneBase p in parent.Panes)
                p.IsVisible = false;

            Dictionary<string, ILayoutContainer> lookupMap = new Dictionary<string, ILayoutContainer>();
            XmlLayoutSerializer s = new XmlLayoutSerializer(DockingManager);
            s.LayoutSerializationCallback += (object sender, LayoutSerializationCallbackEventArgs e) =>
            {
                try
                {
                    //Here we load external content into the docking manager save
                    PaneBase c = e.Content as PaneBase;
                    if (c != null)
                    {
                        c.IsVisible = true; //Since IsVisible was set to false on all these, we need to re-activate the ones that are saved
#if DEBUG
                        Trace.TraceInformation("LayoutManager::LoadFileRaw:LayoutSerializationCallback:e.Content as Pane != null(IsVisible = false):" + c.Title);
#endif
                    }
                    else
                    {
                        foreach (PaneBase p in parent.Panes)
                        {
                            if (p.ContentId == e.Model.ContentId)
                            {
                                // When deserializing WinForms based panes the content is not a pane,
                                // so match the pane by ContentId as a fall back.
                                p.IsVisible = true;
                                e.Model.Content = p;
                                e.Content = p;
                                c = p;
                                break;
                            }
                        }
                    }

                    //Here we keep track of some panels that will be added later
                    foreach (string k in lookupList)
                    {
                        if ((e.Model != null) && (e.Model.ContentId != null) && e.Model.ContentId == k)
                        {
                            lookupMap[k] = e.Model.Parent;
                            break;
                        }
                    }

                    // if it is not one of our (factory) windows, remove it, since we can not add external content from the save file
                    if ((c == null) && (e.Model.Content == null))
                    {
#if DEBUG
                        Trace.TraceInformation("LayoutManager::LoadFileRaw:LayoutSerializationCallback:RemoveChild(" + e.Model.ContentId+")");
#endif
                        e.Model.Parent.RemoveChild(e.Model);
                    }
                }
                catch (Exception ex)
                {
                    ClientWarningManager.get().reportException(ex, "LoadFileRaw: Loading layout failed in LayoutSerializationCallback");
                }
            };
            s.Deserialize(name);

            try
            {
                List<Tuple<string, List<string>>> createLayoutTempList = new List<Tuple<string, List<string>>>();

                //Moved this from LowerPane to here
                if (Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().HasHwFeatureGroup(Zalrevel.ManikinCapabilitiesHelper.SimulatorFeaturesEnum.AdultBleeding) && lookupMap.ContainsKey("CirculationFluids"))
                {
                    createLayoutTempList.Add(new Tuple<string, List<string>>("CirculationFluids", new List<string>() { "Fluids", "Convulsions", "CirculationBleeding" }));
                }

                //This was done before. It does not make sense to have this code in MainWindow (view).. Solution: Move this later to RT since it's always visible.
                if (!Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().HasHwFeatureGroup(Zalrevel.ManikinCapabilitiesHelper.SimulatorFeaturesEnum.AdultBleeding) && lookupMap.ContainsKey("CirculationBleeding"))
                {
                    createLayoutTempList.Add(new Tuple<string, List<string>>("CirculationBleeding", new List<string>() { "CirculationFluids" }));
                }

                Dictionary<string, bool> hiddenLayouts = new Dictionary<string, bool>();

                // Special layout panes to support SimMan3G+
                //
                if (!InstructorApplication.Panes.ConvulsionsPane.HasSimulatorConvulsions())
                {
                    hiddenLayouts["Convulsions"] = true; // still build layout, that gets around wrong layout when using and old simulator
                }

                // Special layout panes to support SimMan3G+
                //
                if (!InstructorApplication.Panes.FluidsPane.HasSimulatorFluids())
                {
                    hiddenLayouts["Fluids"] = true; // still build layout, that gets around wrong layout when using and old simulator
                }

                foreach (Tuple<string, List<string>> t in createLayoutTempList)
                {
                    // Each group ex: lookupMap["CirculationFluids"]
                    ILayoutContainer ilc = lookupMap[t.Item1]; //will trigger if one or both of the containing panes do not have a window assigned

                    List<string> subList = t.Item2;
                    int index = 0;

                    foreach (var subData in subList)
                    {
                        index++;

                        if (lookupMap.ContainsKey(subData))
                            continue;

                        // Contains all existing windows like CPR, IV Therapy etc..
                        IEnumerable<ILayoutElement> elements = DockingManager.Layout.Descendents();
                        LayoutContent foundLayout = GetLayoutContentByContentID(elements, subData);

                        if (foundLayout != null)
                        {
                            foundLayout.IsActive = false;
                            foundLayout.IsSelected = true;
                            foundLayout.NeedAttention = false;
                            foundLayout.FloatingTop = 100;
                            foundLayout.FloatingLeft = 100;
                            foundLayout.FloatingWidth = 500;
                            foundLayout.FloatingHeight = 300;

                            if (ilc != null)
                            {
                                //ilc is the grouping we expected to find, but are missing from the XML
                                //just take the panel in question and add it to the (root) structure

                                //remove link, such as to CirculationBleeding in CirculationBleeding.CirculationFluids
                                if (foundLayout.Parent != null)
                                {
                                    foundLayout.Parent.RemoveChild(foundLayout);
                                }
                            
                                LayoutAnchorablePane lap = ilc as LayoutAnchorablePane;
                                LayoutRoot lr = ilc as LayoutRoot;

                                if (lap != null)
                                {
                                    foreach (LayoutAnchorable child in lap.Children)
                                        child.IsSelected = false; //by default avalon dock bring the first pane forward, which seems coupled with the active content; we only want the (last) content selected
                                    lap.InsertChildAt(0, foundLayout);
                                }
                                else if (lr != null)
                                {
                                    LayoutAnchorable la = foundLayout as LayoutAnchorable;
                                    if (la != null)
                                    {
                                        lr.Hidden.Add(la);
                                        foundLayout.PreviousContainerIndex = index;
                                    }
                                    else
                                    {
                                        ClientWarningManager.get().addDataToLocalLog("Unable to find a LayoutAnchorablePane as parent for a replacer");
                                    }
                                }
                                else
                                {
                                    ClientWarningManager.get().addDataToLocalLog("Unable to find a LayoutAnchorablePane as parent for a replacer");
                                }

                                // Need to hide, so it does not show in "pure" layouts
                                if (hiddenLayouts.ContainsKey(subData))
                                {
                                    LayoutAnchorable la = foundLayout as LayoutAnchorable;
                                    if (la != null)
                                    {
                                        la.Hide();
                                    }
                                }
                            }
                            else
                            {
                                ClientWarningManager.get().addDataToLocalLog("Unable to find a parent for replacer");
                            }

                            if (!hiddenLayouts.ContainsKey(subData))
                            {
                                PaneBase newPane = foundLayout.Content as PaneBase;
                                if (newPane != null)
                                {
                                    newPane.IsVisible = true;
                                }
                                else
                                {
                                    ClientWarningManager.get().addDataToLocalLog("Null content in newPane");
                                }
                            }
                            else
                            {
                                LayoutAnchorable la = foundLayout as LayoutAnchorable;
                                if (la != null)
                                {
                                    la.Hide();
                                }
                            }
                        }
                        else
                        {
                            ClientWarningManager.get().addDataToLocalLog("Unable to find a LayoutContent for newPanel");
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                ClientWarningManager.get().addDataToLocalLog("Error while trying to add missing components: " + exx.ToString());
            }

            bool ret = true;
            foreach (PaneBase p in parent.Panes)
            {
                if (p.IsVisible)
                {
                    ret = false;
                    break;
                }
            }
            if (ret)
                return false;

            ReApplyHideMainWindow();

            return true;
        }

        private LayoutFileResult LoadFile(string name, LayoutType type)
        {
            string p = GetLayoutPath(name, type);

            if (!File.Exists(p))
                return LayoutFileResult.FileMissing;

            if (type == LayoutType.BackToLast)
            {
                // First, store the settings
                //
                string tmp = p + ".temp";
                if (!SaveFileRaw(tmp))
                    return LayoutFileResult.FileSaveFailed;

                // Second, load the previous settings
                //
                if (!LoadFileRaw(p))
                    return LayoutFileResult.FileCorrupt;

                // Last, restore the settings from the backup
                //
                File.Copy(tmp, p, true);
                File.Delete(tmp);
            }
            else
            {
                if (!LoadFileRaw(p))
                    return LayoutFileResult.FileCorrupt;
            }

            // It's possible that this user had saved a RT layout before the fix where TCI and other panes were closed
            // or the user had an earlier backup layout or the upgrade didn't reset the status. 
            // One way to solve this would be to always overwrite the Last layout after it is loaded,
            // but then the user would be forced to always use the default layout and wouldn't be able to modify it between
            // different simulator instances
            //
            if (type == LayoutType.Last)
            {
                string[] simulatorNames = new string[] { ".SimMan3G.", ".SimMan3GEssential.", ".SimMan3GMystic.", ".SimNewB.", ".SimManALS." };

                if (simulatorNames.Any(simulatorName => p.Contains(simulatorName)))
                {
                    // Only SimMan3G platforms include “CPRHistory”
                    //
                    if (!File.ReadAllText(p).Contains("CPRHistory"))  // If it doesn't contain the string it was for a P5
                    {
                        return LoadFile(name, LayoutType.Factory); // Warning recursive call
                    }
                }
            }

            return LayoutFileResult.FileLoaded;
        }

        //http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidfilenamechars.aspx
        public static bool IsValidFileName(string fileName)
        {
            var invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in invalidFileNameChars)
            {
                char[] chars = fileName.ToCharArray();
                if (chars.Contains(c))
                    return false;
            }
            return true;
        }

        private bool SaveFileRaw(string name)
        {
            if (DockingManager == null)
                return false;

            bool ret = true;
            foreach (PaneBase p in parent.Panes)
            {
                if (p.IsVisible)
                {
                    ret = false;
                    break;
                }
            }
            if (ret)
                return false;

            XmlLayoutSerializer s = new XmlLayoutSerializer(DockingManager);
            s.Serialize(name);
            return true;
        }

        private bool SaveFile(string name, LayoutType type)
        {
            if (!SaveFileRaw(GetLayoutPath(name, type)))
                return false;

            parent.UpdateUserLayouts();

            return true;
        }
        
        private LayoutFileResult LoadCategorized(string name, LayoutType type)
        {
            var cat = parent.GetLayoutCategories().ToList(); //get all the layout categories we currently have open

            if (type == LayoutType.Factory || type == LayoutType.User)
            {
                //presumably if someone wants to close the layout they want to go back to a layout that doesn't have a scenario layout open
                SaveFile(string.Join(Separator, cat), LayoutType.BackToLast);
            }

            cat.Insert(0, name); //prefix with layout we want to change to
               
            return LoadFile(string.Join(Separator, cat), type);
        }

        private bool SaveCategorized(string name, LayoutType type)
        {
            var cat = parent.GetLayoutCategories().ToList(); //get all the layout categories we currently have open
            
            if (type == LayoutType.User)
            {
                //presumably if someone wants to close the layout they want to go back to a layout that doesn't have a scenario layout open
                SaveFile(string.Join(Separator, cat), LayoutType.BackToLast);
            }

            //the layout is given the name of the layouts currently open, so that we can later look up the correct layout in a LoadCategorized call
            if (name != null)
            {
                cat.Insert(0, name); //this is used to prefix users layout with "*"
            }
            return SaveFile(string.Join(Separator, cat), type);
        }

        public bool SaveLastLayout()
        {
#if !DEBUG
            try
            {
#endif
                if (!_layoutLoadedFromScenario)
                {
                    Log.Info("LayoutManager: Saving layout as last layout");
                    return SaveCategorized(null, LayoutType.Last);
                }
                else
                {
                    Log.Info("LayoutManager: Layout was from scenario/theme, so not storing any changes");
                }
                
                return false;
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, "Unable to save last layout");
                return false;
            }
#endif
        }

        public bool SaveUserLayout(string name)
        {
#if !DEBUG
            try
            {
#endif
                return SaveCategorized(name, LayoutType.User);
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, string.Format("Unable to save user layout for name '{0}'", name));
                return false;
            }
#endif
        }

        private List<string> GetCategorizedNameList()
        {
            string[] gen = parent.GetLayoutCategories();

            List<string> levels = new List<string>();
            List<string> list = new List<string>();

            foreach (string s in gen)
            {
                list.Add(s);
                levels.Add(string.Join(Separator, list.ToArray()));
            }
            levels.Reverse();

            return levels;
        }
        
        public bool LoadFactoryLayout()
        {
#if !DEBUG
            try
            {
#endif
                foreach (var name in GetCategorizedNameList())
                {
                    LayoutFileResult e = LoadFile(name, LayoutType.Factory);
                    if (e == LayoutFileResult.FileLoaded)
                        return true;

                    if (e == LayoutFileResult.FileCorrupt)
                    {
                        ClientWarningManager.get().reportError(string.Format("Failed to load layout for '{0}'", name));
                    }
                }
                
                if (LoadFile(EmptyName, LayoutType.Factory) == LayoutFileResult.FileLoaded)
                    return true;

                return false;
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, "Unable to load factory layout");
                return false;
            }
#endif
        }

        public bool LoadUserLayout(string name)
        {
#if !DEBUG
            try
            {
#endif
                return LoadCategorized(name, LayoutType.User) == LayoutFileResult.FileLoaded;
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, string.Format("Unable to load user layout for name '{0}'", name));
                return false;
            }
#endif
        }

        public bool BackToLastLayout()
        {
#if !DEBUG
            try
            {
#endif
                foreach (var name in GetCategorizedNameList())
                {
                    if (LoadFile(name, LayoutType.BackToLast) == LayoutFileResult.FileLoaded)
                        return true;
                }
                
                return false;
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, "Unable to go back to last layout");
                return false;
            }
#endif
        }

        public bool LoadLastLayout()
        {
            if (CheckForScenarioLayout())
            {
                return true;
            }

#if !DEBUG
            try
            {
#endif
                foreach (var name in GetCategorizedNameList())
                {
                    switch (LoadFile(name, LayoutType.Last))
                    {
                        case LayoutFileResult.FileLoaded:
                            return true;
                        case LayoutFileResult.FileCorrupt:
                            ClientWarningManager.get().reportError(string.Format("Failed to read last layout for '{0}'", name));
                            break;
                    }

                    switch (LoadFile(name, LayoutType.Factory))
                    {
                        case LayoutFileResult.FileLoaded:
                            return true;
                        case LayoutFileResult.FileCorrupt:
                            ClientWarningManager.get().reportError(string.Format("Failed to read factory layout for '{0}'", name));
                            break;
                    }
                }
                
                if (LoadFile(EmptyName, LayoutType.Factory) == LayoutFileResult.FileLoaded)
                    return true;

                return false;
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, "Unable to load last layout");
                return false;
            }
#endif
        }

        private string scenarioLayout = "";
        private string ScenarioLayout
        {
            get
            {
                return scenarioLayout;
            }
            set
            {
                if (scenarioLayout != value)
                {
                    scenarioLayout = value;
                    if (scenarioLayout.Contains('.'))
                    {
                        // Removes everything after the first "dot¨ (including the "dot¨) 
                        // Old file name design, the new doesn’t use dots (anymore)
                        //
                        string name = Path.GetFileNameWithoutExtension(scenarioLayout);
                        int dotIndex = name.IndexOf('.');
                        Global.MainWindowLib.ScenarioLayoutName = dotIndex >= 0 ? name.Substring(0, dotIndex) : name;
                    }
                    else
                    {
                        Global.MainWindowLib.ScenarioLayoutName = scenarioLayout;
                    }
                    parent.UpdateUserLayouts();
                }
            }
        }

        protected bool HasScenarioLayout
        {
            get { return scenarioLayout.Length > 0; }
            private set {  }
        }

        public bool CheckForScenarioLayout()
        {
            string folder = Path.Combine(ObsaVex.FolderManager.Get().GetUnpackedScenarioFolder(), "Layouts");

            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.xml", SearchOption.TopDirectoryOnly);

                if (files.Length > 0)
                {
                    ScenarioLayout = files[0];

                    // Warning: Why is this load done directly. Why not act upon return value in caller.
                    bool hasScenarioLayout = LoadScenarioLayout();
                    return hasScenarioLayout;
                }
            }

            _layoutLoadedFromScenario = false;
            ScenarioLayout = "";
            return false;
        }

        public bool LoadScenarioLayout()
        {
            if (HasScenarioLayout && File.Exists(ScenarioLayout))
            {
                _layoutLoadedFromScenario = true;
                return LoadFileRaw(ScenarioLayout);
            }
            else
            {
                _layoutLoadedFromScenario = false; //no scenario layout
                ScenarioLayout = ""; //remove path
            }

            return false;
        }

        public bool LoadBrowseLayout(string filePath) 
        {
#if !DEBUG
            try {
#endif
                return LoadFileRaw(filePath);
#if !DEBUG
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex, string.Format("Unable to load layout browsed for: '{0}'", filePath));
                return false;
            }
#endif
        }


        public bool FindAndLoadLayout(string fileNameOrPath)
        {
            string path = fileNameOrPath;

            if (!File.Exists(path))
                path = ObsaVex.FolderManager.Get().GetUnpackedScenarioFolder() + @"\Layouts\" + fileNameOrPath;

            if (!File.Exists(path))
                path = GetPath(false) + @"\" + fileNameOrPath;

            if (!File.Exists(path))
                path = GetPath(true) + @"\" + fileNameOrPath;

            // That’s all we are going to search through, if the user has a shortcut to a folder that is accessible
            // from another user we need to allow for that, since that is likely a setup scenario
            //
            if (!File.Exists(path))
            {
                ClientWarningManager.get().reportError(string.Format("Unable to find and load layout file: '{0}'", fileNameOrPath));
                return false;
            }

            return LoadBrowseLayout(path);
        }

        protected List<PaneBase> temporarilyHiddenPanes = new List<PaneBase>();
        protected bool isMainWindowHidden = false;

        public void HideMainWindow()
        {
            isMainWindowHidden = true;
            foreach (PaneBase p in parent.Panes)
            {
                if (p.IsVisible && !temporarilyHiddenPanes.Contains(p))
                {
                    temporarilyHiddenPanes.Add(p);
                }

                if (p.IsVisible)
                {
                    p.IsVisible = false;
                }
            }
        }

        public void MainWindowShown()
        {
            isMainWindowHidden = false;

            foreach (PaneBase p in parent.Panes)
            {
                if (temporarilyHiddenPanes.Contains(p))
                {
                    if (!p.IsVisible)
                    {
                        p.IsVisible = true;
                    }
                }
            }
            temporarilyHiddenPanes.Clear();
        }

        protected void ReApplyHideMainWindow()
        {
            if (isMainWindowHidden)
            {
                HideMainWindow();
            }
        }
    }
}
