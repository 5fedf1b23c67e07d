/*
 * Connects a CTG graph view model to instructor parameters mirrored from a server and to a
 * CtgReceiver that collects the CTG stream. After construction, SetupParameters creates each
 * parameter and, for most of them, registers a change listener and calls it at once so the current
 * value is applied: IP and port go to the receiver, region and profile go to display and grid
 * settings, and the centiSeconds clock drives display ticks and resets. A presets editor dialog is
 * shared by all instances through static fields guarded by one lock. Dispose detaches listeners
 * and releases the receiver.
 */
using CtgStreaming;
using ElteNoPublic;
using ElteNoPublic.Tools;
using FensaRel.Properties;
using Microsoft.Win32;
using NetClientLib;
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Control = System.Windows.Controls.Control;

namespace FensaRel.Ctg
{
    public class CtgInstructorMonitor_VM : PropertyChangedBase, IDisposable
    {
        #region Data content

        private CtgGraph_VM _ctgDisplay = new CtgGraph_VM();

        private bool _hasLicense = true;

        private CtgReceiver data;

        /// <summary>
        /// The receiver is created and subscribed before any parameter exists, so its multicast
        /// address and port stay unset until SetupIP and SetupPort run.
        /// </summary>
        public CtgInstructorMonitor_VM()
        {
            data = new CtgReceiver(null);
            data.BuffersUpdated += OnBuffersUpdated;
        }

        private void OnBuffersUpdated()
        {
            // The display is given the same receiver object on every buffer update, so it reads
            // the receiver's current buffers rather than a copy kept here.
            CtgDisplay.CtgData = data;
        }

        public void Dispose()
        {
            // Null-conditional calls are needed because a parameter may be null if SetupParameters
            // never ran, stopped early, or the maker returned nothing. Only the parameters that
            // had listeners added are detached here.
            ipDoc?.RemoveValueListener(IPChanged);
            portDoc?.RemoveValueListener(PortChanged);
            centiSeconds?.RemoveValueListener(CentiSecondsChanged);
            regionDoc?.RemoveValueListener(RegionChanged);
            mActiveProfileDoc?.RemoveValueListener(OnProfileChanged);
            _currentFHR?.RemoveValueListener(FhrChanged);
            prepareForNewSession?.RemoveEventListener(PrepareForNewScenario);
            if (data != null)
            {
                data.BuffersUpdated -= OnBuffersUpdated;
                data.Dispose();
                data = null;
            }
        }
        #endregion

        #region Parameters

        /// <summary>
        /// Static, so the list name is resolved once for the type and shared by every instance.
        /// </summary>
        private static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");
        private ParameterDocValue<string> ipDoc;
        private ParameterDocValue<int> portDoc;
        private ParameterDocValue<string> regionDoc;
        private ParameterDocValue<string> mActiveProfileDoc;
        private ParameterDocValue<int> drawtimeDoc;
        private ParameterDocValue<int> fhrBaselineDoc;
        private ParameterDocValue<double> uaBaselineDoc;
        private ParameterDocEvent prepareForNewSession;

        private ParameterVariableInteger centiSeconds;
        private ParameterDocValue<string> serverPresetsDoc;
        private ParameterDocValue<string> simulationPresetsDoc;
        private ParameterDocValue<string> combinedPatternDoc;
        private ParameterDocValue<string> fhrPatternDoc;
        private ParameterDocValue<string> bvPatternDoc;
        private ParameterDocValue<string> uaPatternDoc;
        private ParameterDocValue<int> _currentFHR;
        private ParameterDocValue<bool> _isSimStoreScenario;

        /// <summary>
        /// Setup MessageListeners
        /// </summary>
        public void SetupParameters()
        {
            // Order matters: SetupDrawTime must run before SetupCentiSeconds and
            // SetupPrepareForNewSession, because their handlers run at once and read drawtimeDoc.
            // An exception in any step is swallowed, and every later step is skipped.
            try
            {
                // SetupExecute later reads this value when it builds the presets dialog.
                SetupIsSimStoreDoc();

                SetupRegion();
                SetupDrawTime();
                SetupPort();
                SetupIP();
                SetupCentiSeconds();
                SetupPrepareForNewSession();

                SetupServerPresets();
                SetupSimulationPresets();
                SetupLiveData();
                SetupPatterns();
                SetupCurrentFHR();
                SetupShowEFMEditor();

            }
            catch (Exception)
            {
            }
        }

        protected void SetupIP()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            // The direct cast throws InvalidCastException if the maker returns another parameter
            // type, while a null return only skips the listener.
            ipDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.StreamIP", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            if (ipDoc != null)
            {
                ipDoc.AddValueListener(IPChanged);
                // Called once with null arguments so the value the parameter already holds is
                // applied without waiting for a change.
                IPChanged(null, null);
            }
        }

        protected void IPChanged(object sender, EventArgs args)
        {
            data.MulticastIP = ipDoc.paramValue;
        }

        protected void SetupPort()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            portDoc = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.StreamPort", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            if (portDoc != null)
            {
                portDoc.AddValueListener(PortChanged);
                PortChanged(null, null);
            }
        }

        protected void PortChanged(object sender, EventArgs args)
        {
            data.MulticastPort = portDoc.paramValue;
        }

        protected void SetupRegion()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            regionDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.Region", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            if (regionDoc != null)
            {
                regionDoc.AddValueListener(RegionChanged);
                RegionChanged(null, null);
            }

            mActiveProfileDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SAPS_activeProfileId", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            if (mActiveProfileDoc != null)
            {
                mActiveProfileDoc.AddValueListener(OnProfileChanged);
                OnProfileChanged(null, null);
            }

        }

        /// <summary>
        /// The display region follows the string value of the region parameter.
        /// </summary>
        protected void RegionChanged(object sender, EventArgs args)
        {
            // A null value or any other unrecognised string falls through to default and gives
            // NonUS.
            switch (regionDoc.paramValue)
            {
                case "US":
                    _ctgDisplay.DisplayRegion = CtgDisplayRegion.US;
                    break;
                case "NonUS":
                    _ctgDisplay.DisplayRegion = CtgDisplayRegion.NonUS;
                    break;
                case "CH":
                    _ctgDisplay.DisplayRegion = CtgDisplayRegion.CH;
                    break;
                default:
                    _ctgDisplay.DisplayRegion = CtgDisplayRegion.NonUS;
                    break;
            }
        }

        protected void OnProfileChanged(object sender, EventArgs args)
        {
            // An empty profile id skips the update, so the grid keeps whatever levels it had
            // before. The four alarm levels are fetched by name from the client manager each time
            // the profile changes.
            if (mActiveProfileDoc.paramValue.Length > 0)
            {
                Grid_VM.UpperRedLevel = NetClientManager.sGet().easyGetInt($"fetalMonitorUpperRedLevel", "");
                Grid_VM.UpperYellowLevel = NetClientManager.sGet().easyGetInt($"fetalMonitorUpperYellowLevel", "");
                Grid_VM.LowerYellowLevel = NetClientManager.sGet().easyGetInt($"fetalMonitorLowerYellowLevel", "");
                Grid_VM.LowerRedLevel = NetClientManager.sGet().easyGetInt($"fetalMonitorLowerRedLevel", "");
            }
        }

        // Efm setup
        protected static Action showEFMEditorAction = null;
        /// <summary>
        /// Static entry point. It runs the action installed by the most recent SetupShowEFMEditor
        /// call, and does nothing if no instance has got that far in SetupParameters.
        /// </summary>
        public static void ShowEFMEditor()
        {
            if (showEFMEditorAction != null)
            {
                showEFMEditorAction();
            }
        }

        protected void SetupShowEFMEditor()
        {
            // Each call overwrites the static action, so the last instance to finish setup is the
            // one whose SetupExecute opens the editor.
            showEFMEditorAction = () => 
            {
                SetupExecute();
            };
        }

        /// <summary>
        /// The lock and the dialog reference are static, so all instances share at most one open
        /// presets editor.
        /// </summary>
        private static object _setupDialogLock = new object();
        private static IDialog _setupDialog = null;
        public static void CloseEFMEditor()
        {

                // Any exception from Close is ignored. If Close throws, the reference is not
                // cleared.
                lock (_setupDialogLock)
                {
                    try
                    {
                        if (_setupDialog != null)
                        {
                            _setupDialog.Close();
                            _setupDialog = null;
                        }

                    }
                    catch
                    {

                    }
                }
        }

        protected void SetupDrawTime()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            // No listener is added; the draw delay is read on demand when a timestamp is computed.
            drawtimeDoc = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.DrawDelay", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        protected void SetupLiveData()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            fhrBaselineDoc = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CTG.FHR.Baseline", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            uaBaselineDoc = (ParameterDocValue<double>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CTG.UA.Baseline", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        protected void SetupPrepareForNewSession()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            // Unlike the direct casts, "as" gives null for a parameter of another type, and then
            // no listener is added.
            this.prepareForNewSession = pm.createServerMirrorParameter(ParameterListName, "Session Ready For Start", ParameterType.INSTRUCTOR, SendBehavior.LISTENER) as ParameterDocEvent;
            if (this.prepareForNewSession != null)
            {
                this.prepareForNewSession.AddEventListener(PrepareForNewScenario);
                this.PrepareForNewScenario(null, null);
            }
        }

        private void PrepareForNewScenario(object o, PropertyChangedEventArgs args)
        {
            // Rewinds the display to the current clock, e.g. centiSeconds 3000 and draw delay 500
            // give 3000 * 10 - 500 = 29500 ms.
            _ctgDisplay.Reset((centiSeconds.paramValue * 10) - drawtimeDoc.paramValue);
        }

        protected void SetupCentiSeconds()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            // Registered as a VARIABLE parameter, unlike the INSTRUCTOR ones. "as" leaves it null
            // if the type does not match.
            centiSeconds = pm.createServerMirrorParameter(ParameterListName, "centiSeconds", ParameterType.VARIABLE, SendBehavior.LISTENER) as ParameterVariableInteger;
            if (centiSeconds != null)
            {
                centiSeconds.AddValueListener(CentiSecondsChanged);
                CentiSecondsChanged(null, null);
            }
        }

        protected void CentiSecondsChanged(object sender, EventArgs args)
        {
            if (centiSeconds.paramValue == 0)
            {
                // A clock of zero clears the receiver's buffers before the tick below is
                // considered.
                data.Reset();
            }

            // centiSeconds times 10 gives milliseconds, and the draw delay is subtracted, e.g.
            // 1250 * 10 - 500 = 12000.
            var timestamp = (centiSeconds.paramValue * 10) - drawtimeDoc.paramValue;
            // 12000 % 1000 is 0, so the display ticks; at 1251 the timestamp is 12010 and nothing
            // is sent. Negative multiples such as -1000 also pass, since their remainder is 0.
            if (timestamp % 1000 == 0) // only update once per second
            {
                _ctgDisplay.Tick(timestamp);
            }
        }

        protected void SetupServerPresets()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            serverPresetsDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.ServerPresets", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        protected void SetupSimulationPresets()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            simulationPresetsDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.SimulationPresets", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        protected void SetupPatterns()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            combinedPatternDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.Combined.Pattern", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            fhrPatternDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.FHR.Pattern", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            bvPatternDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.BV.Pattern", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            uaPatternDoc = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.UA.Pattern", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        protected void SetupCurrentFHR()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            _currentFHR = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.CTG.FHR.Rate", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
            if (_currentFHR != null)
            {
                _currentFHR.AddValueListener(FhrChanged);
                FhrChanged(null, null);
            }
        }

        protected void FhrChanged(object sender, EventArgs args)
        {
            // Only raises the notification; bindings then read the value through the CurrentFHR
            // getter.
            NotifyPropertyChanged("CurrentFHR");
        }

        private void SetupIsSimStoreDoc()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            _isSimStoreScenario = (ParameterDocValue<bool>)pm.createServerMirrorParameter(ParameterListName, "SimSW_IsSimStoreScenario", ParameterType.INSTRUCTOR, SendBehavior.LISTENER);
        }

        public CtgGraph_VM CtgDisplay
        {
            get
            {
                return _ctgDisplay;
            }
        }

        public bool HasLicense
        {
            get
            {
                return _hasLicense;
            }
            set
            {
                _hasLicense = value;
                // The notification is raised on every set, even when the value has not changed.
                NotifyPropertyChanged("HasLicense");
            }
        }

        public int CurrentFHR
        {
            get
            {
                // Returns 0 while the parameter has not been set up.
                if (_currentFHR != null)
                {
                    return _currentFHR.paramValue;
                }
                return 0;
            }
        }

        #endregion

        #region Setup Actions
        public void SetupExecute()
        {
            // The shared lock keeps two callers from each opening a dialog; a second call only
            // brings the open one to front.
            lock (_setupDialogLock)
            {
                try
                {
                    if (_setupDialog != null)
                    {
                        _setupDialog.BringToFront();
                        return;
                    }

                    var LocalPatterns = "";
                    var server = serverPresetsDoc.paramValue;
                    var sim = simulationPresetsDoc.paramValue;
                    // Local presets are kept per user in CtgPresets.xml under the CTG directory.
                    String LocalPatternPath = ObsaVex.FolderManager.Get().GetUserCtgDirectory() + "/CtgPresets.xml";
                    CtgManagePresets_VM vm = null;
                    IDialog dlg = null;
                    // A missing file is treated as an empty preset list. The first changed list
                    // written on close creates the file.
                    if (File.Exists(LocalPatternPath))
                    {
                        LocalPatterns = File.ReadAllText(LocalPatternPath);
                    }
                    vm = new CtgManagePresets_VM(LocalPatterns, server, sim, 500, false, _isSimStoreScenario.paramValue);

                    dlg = WindowManager.CreateOldStyleDialog(vm, false, false, 540, 600, false);
                    vm.DisplayRegion = CtgDisplay.DisplayRegion;
                    // The close handler takes the same lock before writing the file and clearing
                    // the shared dialog reference.
                    vm.RequestClose += () => {
                        lock (_setupDialogLock)
                        {
                            // The file is written only when the dialog's presets differ from what
                            // was read or last saved.
                            if (!vm.LocalPatterns.Equals(LocalPatterns))
                            {
                                LocalPatterns = vm.LocalPatterns;
                                File.WriteAllText(LocalPatternPath, LocalPatterns);
                           }
                            dlg.Close();
                            _setupDialog = null;
                        }

                    };
                    dlg.Show();
                    // The reference is set after Show but still inside the lock, so a caller
                    // waiting on the lock sees the dialog as open.
                    _setupDialog = dlg;
                }
                catch (Exception)
                {
                }
            }
        }

        private void vm_ApplyPresetsCallback(List<string> patterns, Dictionary<string, string> values)
        {
            foreach (var kvp in values)
            {
                switch (kvp.Key)
                {
                    case "FhrBaseline":
                        this.fhrBaselineDoc.paramValue = int.Parse(kvp.Value, CultureInfo.InvariantCulture);
                        break;

                    case "UaBaseline":
                        this.uaBaselineDoc.paramValue = double.Parse(kvp.Value, CultureInfo.InvariantCulture);
                        break;

                    default:
                        break;
                }
            }
        }

        public ICommand SetupCommand
        {
            get
            {
                // A new command is built on each get. Executing it calls SetupExecute, which
                // reuses any dialog already open.
                return new RelayCommand((object o) =>
                {
                    SetupExecute();
                });
            }
        }
        #endregion
    }
}
