/*
 * Keeps four families of CTG pattern presets (combined, FHR, BV and UA) in step with mirrored
 * parameter docs, and with preset XML gathered from two doc strings and a local CtgPresets.xml
 * file. After construction, SetupParameters must run: it creates the numeric, pattern, step and
 * preset docs, loads and sorts every preset, then replays each pattern doc so the selection
 * matches the doc's XML. When nothing matches, the selection falls back to that family's "Custom"
 * or placeholder entry. Values arriving from docs are bracketed by incomingDocChange or FromModel
 * so they are not written straight back. User edits to numeric values are debounced on background
 * workers before they reach their docs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.ComponentModel;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using ElteNoPublic.Tools;
using FensaRel.Ctg;
using System.Windows.Input;
using NetClientLib;
using NetParamLibCS;
using System.IO;
using ObsaVex;

namespace FensaRel
{
    public partial class CtgLibraryViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Every createServerMirrorParameter call in this class uses this one list name, which is
        /// obtained for "CL" once per type.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        ParameterDocValue<string> _contractionPhaseDoc;

        // Doc variables
        ParameterDocValue<string> _combinedPatternDoc;
        /// <summary>
        /// Each pattern doc holds the XML of the active pattern for its family. A null or empty
        /// string means no pattern, which the Update*Presets methods map to the family's
        /// placeholder entry.
        /// </summary>
        ParameterDocValue<string> _fhrPatternDoc;
        ParameterDocValue<string> _bvPatternDoc;
        ParameterDocValue<string> _uaPatternDoc;

        // Step doc variables
        ParameterDocValue<int> _combinedStepDoc;
        /// <summary>
        /// Step docs hold a zero-based index into the PhaseCol of the matching pattern. The
        /// *CurrentStep setters write local changes back to them.
        /// </summary>
        ParameterDocValue<int> _fhrStepDoc;
        ParameterDocValue<int> _bvStepDoc;
        ParameterDocValue<int> _uaStepDoc;

        /// <summary>
        /// These three sets hold parameter ids as they appear in preset XML, not the long doc ids.
        /// GetPresetType classifies a preset by which sets its phase parameters hit, and
        /// MapToPresetParameter converts from doc ids to these ids.
        /// </summary>
        HashSet<string> FhrParameters = new HashSet<string>();
        HashSet<string> BvParameters = new HashSet<string>();
        HashSet<string> UaParameters = new HashSet<string>();

        /// <summary>
        /// Both placeholders are compared by reference (==) throughout, so each must stay the same
        /// instance for the life of the view model. UpdateCombinedPresets overwrites
        /// _customCombined.Data with any incoming XML that matches no loaded preset.
        /// </summary>
        CtgLibraryPattern _customCombined = new CtgLibraryPattern( ) { Id = "Custom", Data = "", Source="" };
        CtgLibraryPattern _noCombined = new CtgLibraryPattern( ) { Id = "None", Data = "", Source = "" };
        /// <summary>
        /// Set while a *PatternChanged handler runs. The Selected*Preset setters then skip writing
        /// the value back to the doc it just came from.
        /// </summary>
        bool incomingDocChange = false;

        /// <summary>
        /// Set around the param.Value writes in DoubleChanged and IntChanged.
        /// ParameterPropertyChanged then ignores those changes and does not debounce and resend a
        /// value that came from the doc itself.
        /// </summary>
        bool FromModel = false;

        // Presets strings
        ParameterDocValue<string> _serverPresetsDoc;
        ParameterDocValue<string> _simulationPresetsDoc;
        /// <summary>
        /// Maps each numeric doc id to (id, ParameterDocValue&lt;int&gt; or
        /// ParameterDocValue&lt;double&gt;, CtgInt_VM or CtgDouble_VM). SetupInt and SetupDouble
        /// add one entry each, and Dictionary.Add throws on a repeated id, so each id may be set up
        /// only once.
        /// </summary>
        Dictionary<string, Tuple<string, object, object>> docs = new Dictionary<string, Tuple<string, object, object>>();

        /// <summary>
        /// Fills the classification sets and the two fixed tonus choices (15 and 30). No doc is
        /// touched here; _customTonus starts at 0 and only joins UaTonusValues when UpdateUaTonus
        /// finds a baseline matching neither choice.
        /// </summary>
        public CtgLibraryViewModel()
        {
            FhrParameters.Add("FhrOffset");
            FhrParameters.Add("FhrAcc");
            FhrParameters.Add("FhrEarlyDecel");
            FhrParameters.Add("FhrLateDecel");
            FhrParameters.Add("FhrVariableDecel");
            FhrParameters.Add("FhrSynchedDecel");
            FhrParameters.Add("FhrSinusoid");
            FhrParameters.Add("FhrCustomDecel");

            BvParameters.Add("LTVGain");
            BvParameters.Add("LTVFreq");
            BvParameters.Add("STVGain");

            UaParameters.Add("UaOffset");
            UaParameters.Add("UaInterval");
            UaParameters.Add("UaDuration");
            UaParameters.Add("UaHeight");

            UaTonusValues.Add(new CtgUaTonus() { Id = "Normal", Value = 15 });
            UaTonusValues.Add(new CtgUaTonus() { Id = "Increased", Value = 30 });

            _customTonus = new CtgUaTonus();
            _customTonus.Id = "Custom";
            _customTonus.Value = 0;
            // Routes every property notification raised by this view model to
            // NotifySettingsUpdated.
            PropertyChanged += NotifySettingsUpdated;
        }

        /// <summary>
        /// Order matters here. The numeric docs must be in the docs map before SetupPatterns,
        /// because the pattern and step handlers index docs by the long ids and would throw
        /// otherwise. The pattern and preset docs must exist before LoadAllPresets reads and
        /// replays them. Any exception skips all later steps, including the file watcher, and is
        /// only written to the console.
        /// </summary>
        public void SetupParameters()
        {
            try
            {
                SetupContractionPhase();
                SetupFhrParams();
                SetupUaParams();
                SetupBvParams();
                SetupServerPresets();
                SetupSimulationPresets();
                SetupPatterns();
                LoadAllPresets();

                // Make sure the presets are refreshed when the local file is updated
                FileSystemWatcher localPresetsWatcher = new FileSystemWatcher() { Path = FolderManager.Get().GetUserCtgDirectory(), Filter = "CtgPresets.xml" };
                localPresetsWatcher.Changed += LocalPresetFileChanged;
                localPresetsWatcher.NotifyFilter = NotifyFilters.LastWrite;
                localPresetsWatcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// FileSystemWatcher raises Changed on a thread-pool thread. The reload is marshalled to
        /// the WPF dispatcher because LoadAllPresets clears and refills collections the UI binds
        /// to. One save may raise several Changed events, and each queues a full reload.
        /// </summary>
        void LocalPresetFileChanged(object sender, FileSystemEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new Action(() => 
            {
                LoadAllPresets();
            }));
        }

        void SetupContractionPhase()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _contractionPhaseDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pregnant.ContractionPhase", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_contractionPhaseDoc != null)
                _contractionPhaseDoc.AddValueListener(ContractionPhaseChanged);
        }

        void ContractionPhaseChanged(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Each Setup*Docs call creates a family's step and pattern docs and replays their current
        /// values. An exception stops the families after it but is only logged, so SetupParameters
        /// still goes on to LoadAllPresets.
        /// </summary>
        protected void SetupPatterns()
        {
            try
            {
                SetupCombinedDocs();
                SetupFhrDocs();
                SetupBvDocs();
                SetupUaDocs();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// The pattern is replayed before the step, so CombinedStepChanged matches individual
        /// presets and highlights parameters against the combined preset just selected.
        /// </summary>
        void SetupCombinedDocs()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _combinedStepDoc = (ParameterDocValue<int>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.Combined.Step", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_combinedStepDoc != null)
                _combinedStepDoc.AddValueListener(CombinedStepChanged);
            _combinedPatternDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.Combined.Pattern", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_combinedPatternDoc != null)
                _combinedPatternDoc.AddValueListener(CombinedPatternChanged);

            // Calling the handlers directly with null sender and args pulls the docs' current
            // values now, rather than only reacting to later changes.
            CombinedPatternChanged(null, null);
            CombinedStepChanged(null, null);
        }

        /// <summary>
        /// Same scheme as SetupCombinedDocs. Pattern first, then step, so FhrStepChanged highlights
        /// the parameters of the FHR preset just selected.
        /// </summary>
        void SetupFhrDocs()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _fhrStepDoc = (ParameterDocValue<int>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.FHR.Step", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_fhrStepDoc != null)
                _fhrStepDoc.AddValueListener(FhrStepChanged);
            _fhrPatternDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.FHR.Pattern", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_fhrPatternDoc != null)
                _fhrPatternDoc.AddValueListener(FhrPatternChanged);

            FhrPatternChanged(null, null);
            FhrStepChanged(null, null);
        }

        /// <summary>
        /// Same scheme for BV, although BvStepChanged only records the step and highlights nothing.
        /// </summary>
        void SetupBvDocs()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _bvStepDoc = (ParameterDocValue<int>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.BV.Step", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_bvStepDoc != null)
                _bvStepDoc.AddValueListener(BvStepChanged);
            _bvPatternDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.BV.Pattern", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_bvPatternDoc != null)
                _bvPatternDoc.AddValueListener(BvPatternChanged);

            BvPatternChanged(null, null);
            BvStepChanged(null, null);
        }

        /// <summary>
        /// Same scheme for UA. UaPatternChanged reads the step straight from _uaStepDoc, because on
        /// this first replay UaCurrentStep has not been updated yet.
        /// </summary>
        void SetupUaDocs()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _uaStepDoc = (ParameterDocValue<int>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.UA.Step", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_uaStepDoc != null)
                _uaStepDoc.AddValueListener(UaStepChanged);
            _uaPatternDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.UA.Pattern", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_uaPatternDoc != null)
                _uaPatternDoc.AddValueListener(UaPatternChanged);

            UaPatternChanged(null, null);
            UaStepChanged(null, null);
        }

        /// <summary>
        /// The flag is set only for the duration of the update, so a user choosing a combined
        /// preset later still writes it to the doc.
        /// </summary>
        void CombinedPatternChanged(object sender, EventArgs args)
        {
            incomingDocChange = true;
            UpdateCombinedPresets(_combinedPatternDoc.paramValue);
            incomingDocChange = false;
        }
        /// <summary>
        /// Assigning CombinedCurrentStep also assigns _combinedStepDoc the value it already holds,
        /// guarded by the cached-field check. Individual matches and slider highlighting are then
        /// recomputed for the new phase of the selected combined preset.
        /// </summary>
        void CombinedStepChanged(object sender, EventArgs args)
        {
            CombinedCurrentStep = _combinedStepDoc.paramValue;
            UpdateMatchingPatterns();
            UpdateFhrParameters(SelectedCombinedPreset, CombinedCurrentStep);
            UpdateUaParameters(SelectedCombinedPreset, CombinedCurrentStep);
        }

        /// <summary>
        /// There are three outcomes. Empty XML selects _noCombined and drops the custom entry. XML
        /// matching a loaded preset selects that preset and drops the custom entry. Any other XML
        /// is stored in _customCombined, which is added if missing and selected. The empty case
        /// returns before matching and highlighting, so the individual families keep whatever state
        /// the setter left them in.
        /// </summary>
        void UpdateCombinedPresets(string xml)
        {
            // LoadAllPresets clears this list, so the None entry is re-added on every replay.
            if (!CombinedPresets.Contains(_noCombined))
                CombinedPresets.Add(_noCombined);
            if (string.IsNullOrEmpty(xml))
            {
                SelectedCombinedPreset = _noCombined;
                CombinedPresets.Remove(_customCombined);
                return;
            }
            CtgLibraryPattern foundPattern = FindPattern(_combinedPresets, xml);
            if (foundPattern == null)
            {
                _customCombined.Data = xml;
                if (!CombinedPresets.Contains(_customCombined))
                    CombinedPresets.Add(_customCombined);
                SelectedCombinedPreset = _customCombined;
            }
            else
            {
                SelectedCombinedPreset = foundPattern;
                CombinedPresets.Remove(_customCombined);
            }
            UpdateMatchingPatterns();
            UpdateFhrParameters(SelectedCombinedPreset, CombinedCurrentStep);
            UpdateUaParameters(SelectedCombinedPreset, CombinedCurrentStep);
        }

        /// <summary>
        /// For the combined preset's current phase, picks per family the first individual preset
        /// whose first-phase parameters all occur there with equal values. It assigns the backing
        /// fields directly, bypassing the setters, so no doc is written and no step list is
        /// rebuilt; only change notifications go out. For _noCombined, whose Data is "",
        /// FindMatchingIndividual returns null and all three families show their placeholder.
        /// </summary>
        void UpdateMatchingPatterns()
        {
            if (SelectedCombinedPreset == null || SelectedCombinedPreset.Data == null) return;
            CtgLibraryPattern foundFhrPattern = FindMatchingIndividual(FhrPresets, SelectedCombinedPreset.Data, CombinedCurrentStep);
            if (foundFhrPattern != null)
                _selectedFhr = foundFhrPattern;
            else
                _selectedFhr = _noFHR;
            NotifyPropertyChanged(() => SelectedFhrPreset);


            CtgLibraryPattern foundBvPattern = FindMatchingIndividual(BvPresets, SelectedCombinedPreset.Data, CombinedCurrentStep);
            if (foundBvPattern != null)
                _selectedBv = foundBvPattern;
            else
                _selectedBv = _noBV;
            NotifyPropertyChanged(() => SelectedBvPreset);


            CtgLibraryPattern foundUaPattern =FindMatchingIndividual(UaPresets, SelectedCombinedPreset.Data, CombinedCurrentStep);
            if (foundUaPattern != null)
                _selectedUa = foundUaPattern;
            else
                _selectedUa = _noUA;
            NotifyPropertyChanged(() => SelectedUaPreset);
        }

        /// <summary>
        /// Same bracketing as CombinedPatternChanged, for the FHR pattern doc.
        /// </summary>
        void FhrPatternChanged(object sender, EventArgs args)
        {
            incomingDocChange = true;
            UpdateFhrPresets(_fhrPatternDoc.paramValue);
            incomingDocChange = false;
        }

        /// <summary>
        /// Highlights the FHR sliders named in the selected FHR preset's phase at the new step.
        /// </summary>
        void FhrStepChanged(object sender, EventArgs args)
        {
            FhrCurrentStep = _fhrStepDoc.paramValue;
            UpdateFhrParameters(SelectedFhrPreset, FhrCurrentStep);
        }

        /// <summary>
        /// With no combined preset, FHR editing is allowed unless the FHR preset has more than one
        /// phase. With any other combined selection, the combined preset's phase count decides, so
        /// a three-phase combined preset blocks editing in all three families. A null
        /// _selectedCombined is not _noCombined and yields true, since IsCombinedSequential is
        /// false for null.
        /// </summary>
        public bool AllowFhrParamChange
        {
            get
            {
                if (_selectedCombined == _noCombined)
                    return !IsFhrSequential;
                return !IsCombinedSequential;
            }
        }

        /// <summary>
        /// Same rule as AllowFhrParamChange, using the BV preset's phase count when no combined
        /// preset is selected.
        /// </summary>
        public bool AllowBvParamChange
        {
            get
            {
                if (_selectedCombined == _noCombined)
                    return !IsBvSequential;
                return !IsCombinedSequential;
            }
        }

        /// <summary>
        /// Same rule as AllowFhrParamChange, using the UA preset's phase count when no combined
        /// preset is selected.
        /// </summary>
        public bool AllowUaParamChange
        {
            get
            {
                if (_selectedCombined == _noCombined)
                    return !IsUaSequential;
                return !IsCombinedSequential;
            }
        }

        /// <summary>
        /// Sequential means the parsed Pattern has more than one phase; null and the None
        /// placeholder count as not sequential.
        /// </summary>
        public bool IsCombinedSequential
        {
            get
            { 
                if (_selectedCombined == null || _selectedCombined == _noCombined)
                    return false;
                return _selectedCombined.Pattern.PhaseCol.Count > 1;
            }
        }

        /// <summary>
        /// Placeholders and presets without a parsed Pattern count as not sequential, so their
        /// parameters stay editable.
        /// </summary>
        public bool IsFhrSequential
        {
            get 
            {
                if (_selectedFhr == null || _selectedFhr == _noFHR || _selectedFhr.Pattern == null) return false;
                return _selectedFhr.Pattern.PhaseCol.Count > 1;
            }
        }

        public bool IsBvSequential
        {
            get 
            {
                if (_selectedBv == null || _selectedBv == _noBV || _selectedBv.Pattern == null) return false;
                return _selectedBv.Pattern.PhaseCol.Count > 1;
            }
        }

        public bool IsUaSequential
        {
            get 
            {
                if (_selectedUa == null || _selectedUa == _noUA || _selectedUa.Pattern == null) return false;
                return _selectedUa.Pattern.PhaseCol.Count > 1;
            }
        }

        /// <summary>
        /// Creates the view model with the given default and range, and subscribes it to the
        /// debounce. It then creates the read-only mirror doc and records both under the id. If a
        /// doc came back, IntChanged copies the doc's current value over the default. For example,
        /// the FHR baseline starts at 140 only until that copy. The entry must be added before
        /// IntChanged runs, because IntChanged finds it by doc.Name, which assumes the doc's Name
        /// equals the id.
        /// </summary>
        protected CtgInt_VM SetupInt(string id, int value, int min, int max)
        {
            CtgInt_VM param = new CtgInt_VM(id, value, min, max);
            param.PropertyChanged += ParameterPropertyChanged;

            ParameterDocValue<int> doc = (ParameterDocValue<int>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, id, NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            Tuple<string, object, object> tuple = new Tuple<string, object, object>(id, doc, param);
            docs.Add(id, tuple);
            if (doc != null)
            {
                doc.AddValueListener(IntChanged);
                IntChanged(doc, null);
            }
            return param;
        }

        /// <summary>
        /// Double counterpart of SetupInt. The entry is added before the first DoubleChanged call
        /// for the same lookup reason.
        /// </summary>
        protected CtgDouble_VM SetupDouble(string id, double value, double min, double max)
        {
            CtgDouble_VM param = new CtgDouble_VM(id, value, min, max);
            param.PropertyChanged += ParameterPropertyChanged;

            ParameterDocValue<double> doc = (ParameterDocValue<double>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, id, NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            Tuple<string, object, object> tuple = new Tuple<string, object, object>(id, doc, param);

            docs.Add(id, tuple);
            if (doc != null)
            {
                doc.AddValueListener(DoubleChanged);
                DoubleChanged(doc, null);
            }
            return param;
        }

        /// <summary>
        /// Copies the doc value into its view model under FromModel. For the UA baseline it also
        /// re-syncs the tonus combobox, which must happen after FromModel is cleared, since
        /// UpdateUaTonus reads the new value.
        /// </summary>
        void DoubleChanged(object sender, EventArgs args)
        {
            ParameterDocValue<double> doc = sender as ParameterDocValue<double>;
            CtgDouble_VM param = docs[doc.Name].Item3 as CtgDouble_VM;
            FromModel = true;
            param.Value = doc.paramValue;
            FromModel = false;
            if (param.Id == "Zalrevel.Response.CTG.UA.Baseline")
            {
                UpdateUaTonus();
            }
        }

        /// <summary>
        /// Int counterpart of DoubleChanged, with no extra follow-up.
        /// </summary>
        void IntChanged(object sender, EventArgs args)
        {
            ParameterDocValue<int> doc = sender as ParameterDocValue<int>;
            CtgInt_VM param = docs[doc.Name].Item3 as CtgInt_VM;
            FromModel = true;
            param.Value = doc.paramValue;
            FromModel = false;
        }

        /// <summary>
        /// Only "Value" changes made outside a doc update count as user edits. SettingsUpdated
        /// fires at once, even when ApplyDirectly is off, while the doc write waits for the
        /// debounce. Workers are tracked per parameter instance, so editing two different sliders
        /// runs two independent timers.
        /// </summary>
        void ParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (FromModel) return;
            if (sender is CtgDouble_VM || sender is CtgInt_VM)
            {
                if (e.PropertyName == "Value")
                {
                    SettingsUpdated?.Invoke();
                    // This is a debounce. Each new edit cancels the pending worker for the same
                    // parameter and starts a new one, so during a slider drag only the last value,
                    // once it has been stable for about 500 ms (50 × 10 ms), is written to the doc.
                    BackgroundWorker pending;
                    // A finished worker stays in the map until it is replaced, so only a busy one
                    // needs cancelling.
                    if (valueDelays.TryGetValue(sender, out pending) && pending.IsBusy)
                    {
                        pending.CancelAsync();
                    }
                    valueDelay = new System.ComponentModel.BackgroundWorker();
                    valueDelay.WorkerSupportsCancellation = true;
                    valueDelay.DoWork += new System.ComponentModel.DoWorkEventHandler(DelayHandler);
                    valueDelays[sender] = valueDelay;
                    valueDelay.RunWorkerAsync(sender);
                }
            }
        }

        BackgroundWorker valueDelay = new BackgroundWorker();
        /// <summary>
        /// Maps each parameter view model (the event sender) to its most recent worker; it is the
        /// only record used to cancel a pending write.
        /// </summary>
        Dictionary<object, BackgroundWorker> valueDelays = new Dictionary<object, BackgroundWorker>();
        /// <summary>
        /// Runs on a worker thread. The sender is the BackgroundWorker, and e.Argument is the
        /// edited parameter view model. ApplyDirectly is checked once at the start, so with it off
        /// nothing is written. A new edit is noticed within one 10 ms sleep. The value written is
        /// the one held when the wait ends, not the one at the time of the edit.
        /// </summary>
        private void DelayHandler(object sender, DoWorkEventArgs e)
        {
            if (!ApplyDirectly) return;
            for (int i = 0; i < 50; i++)
            {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                System.Threading.Thread.Sleep(10);
            }
            // The doc is found by param.Id, which matches the docs key because SetupInt and
            // SetupDouble pass the same id to both.
            if (e.Argument is CtgDouble_VM)
            {
                CtgDouble_VM param = e.Argument as CtgDouble_VM;
                (docs[param.Id].Item2 as ParameterDocValue<double>).paramValue = param.Value;
            }
            else if (e.Argument is CtgInt_VM)
            {
                CtgInt_VM param = e.Argument as CtgInt_VM;
                (docs[param.Id].Item2 as ParameterDocValue<int>).paramValue = param.Value;
            }
        }

        /// <summary>
        /// Two separate instances with the same Id. The code tells them apart only by reference:
        /// _noFHR stands for an empty doc and _customFHR for unmatched XML.
        /// </summary>
        CtgLibraryPattern _customFHR = new CtgLibraryPattern() { Id = "Custom", Data="", Source = "" };
        CtgLibraryPattern _noFHR = new CtgLibraryPattern() { Id = "Custom", Data = "", Source = "" };

        /// <summary>
        /// The custom entry is added before it is selected, so the bound list contains the selected
        /// item. The placeholder is removed afterwards.
        /// </summary>
        void SelectCustomFhr(string xml)
        {
            _customFHR.Data = xml;
            if (!FhrPresets.Contains(_customFHR))
                FhrPresets.Add(_customFHR);
            SelectedFhrPreset = _customFHR;
            FhrPresets.Remove(_noFHR);
        }

        /// <summary>
        /// Same three outcomes as UpdateCombinedPresets, but the placeholder is added only when the
        /// XML is empty, and both special entries are removed on a match. Example: XML equal to a
        /// loaded FHR preset selects it and leaves neither placeholder in FhrPresets.
        /// </summary>
        void UpdateFhrPresets(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                if (!FhrPresets.Contains(_noFHR))
                    FhrPresets.Add(_noFHR);
                SelectedFhrPreset = _noFHR;
                FhrPresets.Remove(_customFHR);
                return;
            }
            CtgLibraryPattern foundPattern = FindPattern(FhrPresets, xml);
            if (foundPattern == null)
            {
                SelectCustomFhr(xml);
            }
            else
            {
                SelectedFhrPreset = foundPattern;
                FhrPresets.Remove(_noFHR);
                FhrPresets.Remove(_customFHR);
            }
        }

        /// <summary>
        /// The baseline is registered in docs and exposed through FhrBaseline but is kept out of
        /// FhrParams. The six offset and deceleration doubles appear in FhrParams in this order.
        /// </summary>
        void SetupFhrParams()
        {
            SetupInt("Zalrevel.Response.CTG.FHR.Baseline", 140, 0, 200);
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.Offset", 0, -100, 100));
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.Acceleration", 0, 0.01, 1));
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.EarlyDeceleration", 0, 0.01, 1));
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.LateDeceleration", 0, 0.01, 1));
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.VariableDeceleration", 0, 0.01, 1));
            _fhrParams.Add(SetupDouble("Zalrevel.Response.CTG.FHR.SynchedDeceleration", 0, 0.01, 1));
        }

        ObservableCollection<object> _fhrParams = new ObservableCollection<object>();

        public ObservableCollection<object> FhrParams
        {
            get { return _fhrParams; }
        }

        /// <summary>
        /// Throws KeyNotFoundException if read before SetupFhrParams has registered the baseline.
        /// </summary>
        public CtgInt_VM FhrBaseline
        {
            get
            {
                return docs["Zalrevel.Response.CTG.FHR.Baseline"].Item3 as CtgInt_VM;
            }
        }

        /// <summary>
        /// Parses the pattern XML on every call and ignores a step outside 0..PhaseCol.Count-1.
        /// Each FHR parameter in that phase sets IsSelected on its slider when its value is not the
        /// exact string "0". So "0.5" highlights it, while "0.0" also counts as selected. Sliders
        /// whose parameter is absent from the phase keep their previous IsSelected.
        /// </summary>
        private void UpdateFhrParameters(CtgLibraryPattern libPattern, int step)
        {
            if (libPattern == null || string.IsNullOrEmpty(libPattern.Data)) return;
            string pattern = libPattern.Data;
            CtgPatternType common = new CtgPatternType();
            common.FromXml(pattern);
            if (step < 0 || step >= common.PhaseCol.Count) return;
            foreach (CtgParam param in common.PhaseCol[step].ParamCol)
            {
                switch (param.Id)
                {
                    case "FhrOffset":
                        (docs["Zalrevel.Response.CTG.FHR.Offset"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;
                    case "FhrAcc":
                        (docs["Zalrevel.Response.CTG.FHR.Acceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;
                    case "FhrEarlyDecel":
                        (docs["Zalrevel.Response.CTG.FHR.EarlyDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;
                    case "FhrLateDecel":
                        (docs["Zalrevel.Response.CTG.FHR.LateDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;
                    case "FhrVariableDecel":
                        (docs["Zalrevel.Response.CTG.FHR.VariableDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;
                    case "FhrSynchedDecel":
                        (docs["Zalrevel.Response.CTG.FHR.SynchedDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                        break;

                }
            }
        }

        /// <summary>
        /// UaOffset is highlighted when its value is not "0". Interval, duration and height share
        /// one flag, set when interval is neither "60" nor "0", duration is not "0", or height is
        /// neither "45" nor "0". Example: interval "60", duration "0", height "45" clears all
        /// three, while interval "180" highlights all three. If none of them is present, the flag
        /// is false and all three are cleared.
        /// </summary>
        private void UpdateUaParameters(CtgLibraryPattern libPattern, int step)
        {
            try
            {
                if (libPattern == null || string.IsNullOrEmpty(libPattern.Data)) return;
                string pattern = libPattern.Data;
                CtgPatternType common = new CtgPatternType();
                common.FromXml(pattern);
                if (step < 0 || step >= common.PhaseCol.Count) return;
                CtgPhase phase = common.PhaseCol[step];

                CtgParam uaOffset = phase.ParamCol.FirstOrDefault(o => o.Id == "UaOffset");
                if (uaOffset != null)
                {
                    (docs["Zalrevel.Response.CTG.UA.Offset"].Item3 as CtgDouble_VM).IsSelected = uaOffset.PrimitiveValue != "0";
                }

                CtgParam uaInterval = phase.ParamCol.FirstOrDefault(o => o.Id == "UaInterval");
                CtgParam uaDuration = phase.ParamCol.FirstOrDefault(o => o.Id == "UaDuration");
                CtgParam uaContractionHeight = phase.ParamCol.FirstOrDefault(o => o.Id == "UaHeight");
                bool flag = (uaInterval != null && uaInterval.PrimitiveValue != "60" && uaInterval.PrimitiveValue != "0") || (uaDuration != null && uaDuration.PrimitiveValue != "0") || (uaContractionHeight != null && uaContractionHeight.PrimitiveValue != "45" && uaContractionHeight.PrimitiveValue != "0");
                (docs["Zalrevel.Response.CTG.UA.Interval"].Item3 as CtgInt_VM).IsSelected = flag;
                (docs["Zalrevel.Response.CTG.UA.Duration"].Item3 as CtgInt_VM).IsSelected = flag;
                (docs["Zalrevel.Response.CTG.UA.ContractionHeight"].Item3 as CtgDouble_VM).IsSelected = flag;
                // Repeats the FHR highlighting of UpdateFhrParameters, so a combined preset's
                // phase also marks its FHR sliders.
                foreach (CtgParam param in phase.ParamCol)
                {
                    switch (param.Id)
                    {
                            
                        case "FhrOffset":
                            (docs["Zalrevel.Response.CTG.FHR.Offset"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                        case "FhrAcc":
                            (docs["Zalrevel.Response.CTG.FHR.Acceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                        case "FhrEarlyDecel":
                            (docs["Zalrevel.Response.CTG.FHR.EarlyDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                        case "FhrLateDecel":
                            (docs["Zalrevel.Response.CTG.FHR.LateDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                        case "FhrVariableDecel":
                            (docs["Zalrevel.Response.CTG.FHR.VariableDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                        case "FhrSynchedDecel":
                            (docs["Zalrevel.Response.CTG.FHR.SynchedDeceleration"].Item3 as CtgDouble_VM).IsSelected = param.PrimitiveValue != "0";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The three BV doubles in BvParams order. LTVFreq defaults to 0.05, its own minimum, while
        /// both gains default to 0.
        /// </summary>
        void SetupBvParams()
        {
            _bvParams.Add(SetupDouble("Zalrevel.Response.CTG.BV.LTVGain", 0, 0, 15));
            _bvParams.Add(SetupDouble("Zalrevel.Response.CTG.BV.LTVFreq", 0.05, 0.05, 0.5));
            _bvParams.Add(SetupDouble("Zalrevel.Response.CTG.BV.STVGain", 0, 0, 15));
        }

        ObservableCollection<object> _bvParams = new ObservableCollection<object>();

        public ObservableCollection<object> BvParams
        {
            get { return _bvParams; }
        }

        /// <summary>
        /// Same bracketing as CombinedPatternChanged, for the BV pattern doc.
        /// </summary>
        void BvPatternChanged(object sender, EventArgs args)
        {
            incomingDocChange = true;
            UpdateBvPresets(_bvPatternDoc.paramValue);
            incomingDocChange = false;
        }

        /// <summary>
        /// Only records the step, since no BV slider highlighting exists.
        /// </summary>
        void BvStepChanged(object sender, EventArgs args)
        {
            BvCurrentStep = _bvStepDoc.paramValue;
        }

        CtgLibraryPattern _customBV = new CtgLibraryPattern() { Id = "Custom", Data = "", Source = "" };
        CtgLibraryPattern _noBV = new CtgLibraryPattern() { Id = "Custom", Data = "", Source = "" };

        /// <summary>
        /// Same sequence as SelectCustomFhr, for the BV list.
        /// </summary>
        void SelectCustomBv(string xml)
        {
            _customBV.Data = xml;
            if (!BvPresets.Contains(_customBV))
                BvPresets.Add(_customBV);
            SelectedBvPreset = _customBV;
            BvPresets.Remove(_noBV);
        }

        /// <summary>
        /// Same three outcomes as UpdateFhrPresets, for the BV list.
        /// </summary>
        void UpdateBvPresets(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                if (!BvPresets.Contains(_noBV))
                    BvPresets.Add(_noBV);
                SelectedBvPreset = _noBV;
                BvPresets.Remove(_customBV);
                return;
            }
            CtgLibraryPattern foundPattern = FindPattern(BvPresets, xml);
            if (foundPattern == null)
            {
                SelectCustomBv(xml);
            }
            else
            {
                SelectedBvPreset = foundPattern;
                BvPresets.Remove(_noBV);
                BvPresets.Remove(_customBV);
            }
        }

        /// <summary>
        /// Uses the step from _uaStepDoc rather than UaCurrentStep, because during setup the
        /// pattern is replayed before the step and the cached step may still be stale.
        /// </summary>
        void UaPatternChanged(object sender, EventArgs args)
        {
            incomingDocChange = true;
            UpdateUaPresets(_uaPatternDoc.paramValue);
            UpdateUaParameters(SelectedUaPreset, _uaStepDoc.paramValue);
            // This is to make sure GUI updates
            NotifyPropertyChanged(() => UaCurrentStep);
            incomingDocChange = false;
        }

        /// <summary>
        /// Caches the step (the setter writes it back to the same doc) and re-highlights the UA and
        /// FHR sliders for that phase of the selected UA preset.
        /// </summary>
        void UaStepChanged(object sender, EventArgs args)
        {
            UaCurrentStep = _uaStepDoc.paramValue;
            UpdateUaParameters(SelectedUaPreset, _uaStepDoc.paramValue);
        }

        CtgLibraryPattern _customUA = new CtgLibraryPattern() { Id = "Custom", Data = "", Source = "" };
        CtgLibraryPattern _noUA = new CtgLibraryPattern() { Id = "Custom", Data = "", Source = "" };

        void SelectCustomUa(string xml)
        {
            _customUA.Data = xml;
            if (!UaPresets.Contains(_customUA))
                UaPresets.Add(_customUA);
            SelectedUaPreset = _customUA;
            UaPresets.Remove(_noUA);
        }

        /// <summary>
        /// Same three outcomes as UpdateFhrPresets. In addition, after a match or custom selection,
        /// parameters are highlighted again for the doc's step; the empty branch returns before
        /// that.
        /// </summary>
        void UpdateUaPresets(string xml)
        {

            if (string.IsNullOrEmpty(xml))
            {
                if (!UaPresets.Contains(_noUA))
                    UaPresets.Add(_noUA);
                SelectedUaPreset = _noUA;
                UaPresets.Remove(_customUA);
                return;
            }
            CtgLibraryPattern foundPattern = FindPattern(UaPresets, xml);
            if (foundPattern == null)
            { 
                SelectCustomUa(xml);
            }
            else
            {
                SelectedUaPreset = foundPattern;
                UaPresets.Remove(_noUA);
                UaPresets.Remove(_customUA);
            }
            UpdateUaParameters(SelectedUaPreset, _uaStepDoc.paramValue);
        }

        /// <summary>
        /// Both preset docs share PresetsChanged, so a change to either one reloads every family.
        /// </summary>
        protected void SetupServerPresets()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _serverPresetsDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.ServerPresets", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_serverPresetsDoc != null)
                _serverPresetsDoc.AddValueListener(PresetsChanged);
        }

        /// <summary>
        /// Registered exactly like the server presets doc; its XML is loaded second, with source
        /// "Simulation".
        /// </summary>
        protected void SetupSimulationPresets()
        {
            ParameterMaker parameterMaker = ParameterMaker.sGet();
            _simulationPresetsDoc = (ParameterDocValue<string>)parameterMaker.createServerMirrorParameter(ParameterListName, "Zalrevel.Control.CTG.SimulationPresets", NetParamLibCS.ParameterType.PT_ReadOnly, NetParamLibCS.SendBehavior.SB_Never);
            if (_simulationPresetsDoc != null)
                _simulationPresetsDoc.AddValueListener(PresetsChanged);
        }

        /// <summary>
        /// A full reload also replays all pattern docs, so the selections are rebound to the newly
        /// created preset instances.
        /// </summary>
        void PresetsChanged(object sender, EventArgs args)
        {
            LoadAllPresets();
        }

        // Set the Ua tonus combobox equal to the Ua baseline value,
        // by matching with predefined tonus values.
        void UpdateUaTonus()
        {
            // Matching uses exact double equality. Example: a baseline of 30 selects "Increased"
            // and drops the custom entry, while 22.5 sets _customTonus to 22.5, adds it once and
            // selects it.
            CtgUaTonus match = _uaTonusValues.FirstOrDefault(o => o.Value == UaTonus.Value);
            if (match != null)
            {
                UaTonusValues.Remove(_customTonus);
                SelectedUaTonus = match;
            }
            else
            {
                _customTonus.Value = UaTonus.Value;
                if (!UaTonusValues.Contains(_customTonus))
                    UaTonusValues.Add(_customTonus);
                SelectedUaTonus = _customTonus;
            }
        }

        /// <summary>
        /// Clears all four lists, then loads Server, Simulation and Local XML in that order. Sort
        /// uses OrderBy, which is stable, so presets with equal Ids keep that load order. The
        /// pattern docs are then replayed, because the old selected instances are no longer in the
        /// lists. Combined goes last, so its setter and matching decide the final state of the
        /// individual families.
        /// </summary>
        void LoadAllPresets()
        {
            _combinedPresets.Clear();
            _FhrPresets.Clear();
            _BvPresets.Clear();
            _UaPresets.Clear();
            LoadPresets(ServerPresets, "Server");
            LoadPresets(SimulationPresets, "Simulation");
            LoadPresets(LocalPresets, "Local");

            Sort(_combinedPresets);
            Sort(_FhrPresets);
            Sort(_BvPresets);
            Sort(_UaPresets);

            FhrPatternChanged(null, null);
            BvPatternChanged(null, null);
            UaPatternChanged(null, null);
            CombinedPatternChanged(null, null);
        }

        /// <summary>
        /// A "Source" parameter is added to the pattern-level ParamCol before serializing, so Data
        /// records where the preset came from. Phase comparisons in FindPattern never see it, and
        /// it is not in any classification set. Patterns with no known parameters get type "" and
        /// are dropped. A parse error abandons the rest of that source, but presets already added
        /// remain.
        /// </summary>
        void LoadPresets(string xml, string source)
        {
            if (string.IsNullOrEmpty(xml)) return;
            try
            {
                CtgPatterns patterns = new CtgPatterns();
                patterns.FromXml(xml);
                foreach (CtgPatternType pattern in patterns.PatternCol)
                {
                    CtgParam param = new CtgParam();
                    param.Id = "Source";
                    param.PrimitiveValue = source;
                    pattern.ParamCol.Add(param);
                    CtgLibraryPattern libPattern = new CtgLibraryPattern() { Id = pattern.Id, Source = source, Data = pattern.ToXml() };
                    switch (GetPresetType(pattern))
                    {
                        case "Combined":
                            _combinedPresets.Add(libPattern);
                            break;
                        case "FHR":
                            _FhrPresets.Add(libPattern);
                            break;
                        case "BV":
                            _BvPresets.Add(libPattern);
                            break;
                        case "UA":
                            _UaPresets.Add(libPattern);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to load preset");
            }
        }

        /// <summary>
        /// Two or more families present means Combined. Example: phases holding FhrAcc and
        /// UaInterval give "Combined", only LTVGain gives "BV", and no known id gives "".
        /// </summary>
        string GetPresetType(CtgPatternType pattern)
        {
            bool hasFhr = false;
            bool hasBv = false;
            bool hasUa = false;
            string type = "";
            foreach (CtgPhase phase in pattern.PhaseCol)
            {
                foreach (CtgParam param in phase.ParamCol)
                {
                    if (FhrParameters.Contains(param.Id))
                        hasFhr = true;
                    if (BvParameters.Contains(param.Id))
                        hasBv = true;
                    if (UaParameters.Contains(param.Id))
                        hasUa = true;
                }
            }
            if (hasFhr && hasBv || hasFhr && hasUa || hasBv && hasUa)
                type = "Combined";
            else if (hasFhr)
                type = "FHR";
            else if (hasBv)
                type = "BV";
            else if (hasUa)
                type = "UA";
            return type;
        }

        /// <summary>
        /// A structural match needs the same phase count, the same parameter count per phase, and
        /// every parameter found by Id with a case-insensitive equal value. Phase durations and
        /// pattern-level parameters are not compared. Among matches, a preset with the incoming Id
        /// wins at once. Otherwise a Server preset replaces any earlier pick, the first match is
        /// kept, and Simulation replaces Local. Example: matches Local "A" and then Server "B" give
        /// "B".
        /// </summary>
        CtgLibraryPattern FindPattern(ObservableCollection<CtgLibraryPattern> presetList, string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            CtgPatternType patt = new CtgPatternType();
            patt.FromXml(xml);
            CtgLibraryPattern foundPattern = null;
            foreach (CtgLibraryPattern preset in presetList)
            {
                if (preset.Pattern != null)
                {
                    bool match = true;
                    CtgPatternType pre = preset.Pattern;
                    if (patt.PhaseCol.Count == pre.PhaseCol.Count)
                    {
                        for (int i = 0; i < pre.PhaseCol.Count; i++)
                        {
                            CtgPhase preCtgPhase = patt.PhaseCol[i];
                            CtgPhase presetCtgPhase = pre.PhaseCol[i];
                            if (preCtgPhase.ParamCol.Count != presetCtgPhase.ParamCol.Count)
                            {
                                match = false;
                                break;
                            }
                            foreach (CtgParam param1 in preCtgPhase.ParamCol)
                            {
                                CtgParam param2 = presetCtgPhase.ParamCol.FirstOrDefault(o => param1.Id == o.Id);
                                if (param2 == null || param1.PrimitiveValue.ToLower() != param2.PrimitiveValue.ToLower())
                                {
                                    match = false;
                                    break;
                                }
                            }
                            if (!match) break;
                        }
                        if (match)
                        {
                            if (preset.Id == patt.Id) // Prioritize same preset as is sent
                            {
                                foundPattern = preset;
                                break;
                            }
                            else if (preset.Source == "Server") // Prio server
                                foundPattern = preset;
                            else if (foundPattern == null) // Always choose ones found
                                foundPattern = preset;
                            else if (preset.Source == "Simulation" && foundPattern.Source == "Local") // Prio simulation over local
                                foundPattern = preset;
                        }
                    }
                }
            }
            return foundPattern;
        }

        /// <summary>
        /// Only the individual preset's first phase is compared, against the combined pattern's
        /// phase at step, as a subset. Every preset parameter must appear with an equal value, and
        /// extra combined parameters are ignored. Example: preset {FhrAcc=0.5} matches the phase
        /// {FhrAcc=0.5, UaInterval=180}. A first phase with no parameters matches any phase. The
        /// first match in list order is returned.
        /// </summary>
        CtgLibraryPattern FindMatchingIndividual(ObservableCollection<CtgLibraryPattern> presetList, string xml, int step = 0)
        {
            if (string.IsNullOrEmpty(xml)) 
                return null;
            CtgPatternType patt = new CtgPatternType();
            patt.FromXml(xml);
            if (step >= patt.PhaseCol.Count || step < 0) return null;
            foreach (CtgLibraryPattern preset in presetList)
            {
                if (preset.Pattern != null)
                {
                    bool match = true;
                    CtgPatternType pre = preset.Pattern;
                    CtgPhase preCtgPhase = patt.PhaseCol[step];
                    foreach (CtgParam param1 in pre.PhaseCol[0].ParamCol)
                    {
                        CtgParam param2 = preCtgPhase.ParamCol.FirstOrDefault(o => param1.Id == o.Id);
                        if (param2 == null || param1.PrimitiveValue.ToLower() != param2.PrimitiveValue.ToLower())
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                        return preset;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the same collection instance so bindings stay attached. The ordered sequence is
        /// copied out before Clear, because OrderBy is evaluated lazily over this very list.
        /// </summary>
        public void Sort(ObservableCollection<CtgLibraryPattern> list)
        {
            var orderedList = list.OrderBy(pre => pre.Id);
            List<CtgLibraryPattern> sortedList = new List<CtgLibraryPattern>();
            foreach (CtgLibraryPattern pre in orderedList)
            {
                sortedList.Add(pre);
            }
            list.Clear();
            foreach (CtgLibraryPattern pre in sortedList)
            {
                list.Add(pre);
            }
        }

        /// <summary>
        /// When false, the selection setters and the debounce workers write no docs;
        /// ApplySelections pushes the pattern selections instead.
        /// </summary>
        private bool _applyDirectly = true;
        public bool ApplyDirectly
        {
            get { return _applyDirectly; }
            set
            {
                if (_applyDirectly == value) return;
                _applyDirectly = value;
                NotifyPropertyChanged(() => ApplyDirectly);
            }
        }

        /// <summary>
        /// Raw preset XML as currently held in the server presets doc.
        /// </summary>
        private string ServerPresets
        {
            get
            {
                return _serverPresetsDoc.paramValue;
            }
        }

        /// <summary>
        /// Raw preset XML as currently held in the simulation presets doc.
        /// </summary>
        private string SimulationPresets
        {
            get
            {
                return _simulationPresetsDoc.paramValue;
            }
        }

        /// <summary>
        /// Returns "" when the file is missing or the read fails with IOException; LoadPresets
        /// treats that as nothing to load.
        /// </summary>
        private string LocalPresets
        {
            get
            {
                string path = FolderManager.Get().GetUserCtgDirectory() + "/CtgPresets.xml";
                try
                {
                    if (File.Exists(path))
                        return File.ReadAllText(path);
                }
                catch (IOException)
                {
                    // The file is still being written; the watcher reloads it on the next change.
                }
                return "";
            }
        }

        /// <summary>
        /// A way to map from the pulse ids used in listeners, to ids used by preset files.
        /// </summary>
        private string MapToPresetParameter(string id)
        {
            // Unknown ids map to "", which matches no parameter, so UpdatePattern changes nothing
            // for them. Example: "Zalrevel.Response.CTG.UA.ContractionHeight" maps to "UaHeight".
            switch (id)
            {
                case "Zalrevel.Response.CTG.FHR.Offset": return "FhrOffset";
                case "Zalrevel.Response.CTG.FHR.Acceleration": return "FhrAcc";
                case "Zalrevel.Response.CTG.FHR.EarlyDeceleration": return "FhrEarlyDecel";
                case "Zalrevel.Response.CTG.FHR.LateDeceleration": return "FhrLateDecel";
                case "Zalrevel.Response.CTG.FHR.VariableDeceleration": return "FhrVariableDecel";
                case "Zalrevel.Response.CTG.FHR.SynchedDeceleration": return "FhrSynchedDecel";
                case "Zalrevel.Response.CTG.FHR.Sinusoid": return "FhrSinusoid";
                case "Zalrevel.Response.CTG.BV.LTVGain": return "LTVGain";
                case "Zalrevel.Response.CTG.BV.LTVFreq": return "LTVFreq";
                case "Zalrevel.Response.CTG.BV.STVGain": return "STVGain";
                case "Zalrevel.Response.CTG.UA.Offset": return "UaOffset";
                case "Zalrevel.Response.CTG.UA.Interval": return "UaInterval";
                case "Zalrevel.Response.CTG.UA.Duration": return "UaDuration";
                case "Zalrevel.Response.CTG.UA.ContractionHeight": return "UaHeight";
            }
            return "";
        }

        /// <summary>
        /// Edits the given pattern object in place. The first parameter in the phase with the
        /// mapped id and a different value gets the new value, and the pattern Id becomes "Custom"
        /// so FindPattern no longer prefers a same-Id preset. Example: step 1, FHR.Acceleration,
        /// "0.7" over FhrAcc "0.5" sets "0.7". An equal value keeps scanning, and an out-of-range
        /// step or null pattern does nothing.
        /// </summary>
        public void UpdatePattern(CtgPatternType pattern, int step, string id, string value)
        {
            if (pattern == null) return;
            if (step < 0 || step >= pattern.PhaseCol.Count) return;
            CtgPhase phase = pattern.PhaseCol[step];
            string presetParameter = MapToPresetParameter(id);
            foreach (CtgParam param in phase.ParamCol)
            {
                if (param.Id == presetParameter)
                {
                    if (param.PrimitiveValue != value)
                    {
                        pattern.Id = "Custom";
                        param.PrimitiveValue = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Empty data returns before Clear, so the old steps remain. Otherwise there is one step
        /// per phase: Index is one-based, Duration is MinDuration, and RandomDuration is set when
        /// the min and max durations differ. Example: phases (60,60) and (30,90) give step 1 with
        /// duration 60, not random, and step 2 with duration 30, random.
        /// </summary>
        void UpdatePatternData(string newPatt, ObservableCollection<CtgStep> steps)
        {
            if (string.IsNullOrEmpty(newPatt)) return;
            CtgPatternType patt = new CtgPatternType();
            steps.Clear();
            patt.FromXml(newPatt);
            int count = 0;
            foreach (CtgPhase phase in patt.PhaseCol)
            {
                CtgStep step = new CtgStep();
                step.Index = count + 1;
                step.Duration = phase.MinDuration;
                step.RandomDuration = (phase.MinDuration != phase.MaxDuration);
                steps.Add(step);
                count++;
            }
        }

        // Combined

        ObservableCollection<CtgLibraryPattern> _combinedPresets = new ObservableCollection<CtgLibraryPattern>();

        public ObservableCollection<CtgLibraryPattern> CombinedPresets 
        {
            get { return _combinedPresets; }
        }

        ObservableCollection<CtgStep> _combinedSteps = new ObservableCollection<CtgStep>();

        public ObservableCollection<CtgStep> CombinedSteps
        {
            get { return _combinedSteps; }
        }

        int _combinedCurrentStep;

        /// <summary>
        /// The equality guard stops the doc write when a value echoed from the step doc arrives
        /// again.
        /// </summary>
        public int CombinedCurrentStep
        {
            get { return _combinedCurrentStep; }
            set
            {
                if (_combinedCurrentStep == value) return;
                _combinedCurrentStep = value;
                _combinedStepDoc.paramValue = value;
                NotifyPropertyChanged(() => CombinedCurrentStep);
            }
        }

        CtgLibraryPattern _selectedCombined;

        /// <summary>
        /// Choosing a real combined preset rebuilds CombinedSteps and resets every individual
        /// family to its placeholder, which writes none of their docs. Its Data then goes to the
        /// combined doc unless it came from the doc or ApplyDirectly is off. Selecting _noCombined
        /// writes its empty Data, which clears the combined pattern doc. Re-selecting the same
        /// instance does nothing, so replays with freshly loaded instances still run the whole
        /// setter.
        /// </summary>
        public CtgLibraryPattern SelectedCombinedPreset
        {
            get { return _selectedCombined; }
            set
            {
                if (value == _selectedCombined) return;
                _selectedCombined = value;
                if (_selectedCombined != null)
                {
                    UpdatePatternData(_selectedCombined.Data, _combinedSteps);
                    if (_selectedCombined != _noCombined)
                    {
                        UpdateFhrPresets("");
                        UpdateBvPresets("");
                        UpdateUaPresets("");
                    }
                }
                if (!incomingDocChange && ApplyDirectly && _selectedCombined != null)
                    _combinedPatternDoc.paramValue = _selectedCombined.Data;
                NotifyPropertyChanged(() => IsCombinedSequential);
                NotifyPropertyChanged(() => AllowFhrParamChange);
                NotifyPropertyChanged(() => AllowBvParamChange);
                NotifyPropertyChanged(() => AllowUaParamChange);
                NotifyPropertyChanged(() => SelectedCombinedPreset);
                NotifyPropertyChanged(() => CombinedCurrentStep);
                NotifyPropertyChanged(() => IsInLabor);
            }
        }

        // FHR

        ObservableCollection<CtgLibraryPattern> _FhrPresets = new ObservableCollection<CtgLibraryPattern>();

        public ObservableCollection<CtgLibraryPattern> FhrPresets
        {
            get { return _FhrPresets; }
        }

        ObservableCollection<CtgStep> _fhrSteps = new ObservableCollection<CtgStep>();

        public ObservableCollection<CtgStep> FhrSteps
        {
            get { return _fhrSteps; }
        }

        int _fhrCurrentStep;

        public int FhrCurrentStep
        {
            get { return _fhrCurrentStep; }
            set
            {
                if (_fhrCurrentStep == value) return;
                _fhrCurrentStep = value;
                _fhrStepDoc.paramValue = value;
                NotifyPropertyChanged(() => FhrCurrentStep);
            }
        }

        CtgLibraryPattern _selectedFhr;

        /// <summary>
        /// Placeholders neither rebuild FhrSteps nor reach the doc, so after choosing _noFHR the
        /// step list still shows the previous preset's phases.
        /// </summary>
        public CtgLibraryPattern SelectedFhrPreset
        {
            get { return _selectedFhr; }
            set
            {
                if (value == _selectedFhr) return;
                _selectedFhr = value;
                if (_selectedFhr != null && _selectedFhr != _noFHR)
                {
                    UpdatePatternData(_selectedFhr.Data, _fhrSteps);
                }
                if (_selectedFhr != _noFHR && _selectedFhr != null && !incomingDocChange && ApplyDirectly)
                    _fhrPatternDoc.paramValue = _selectedFhr.Data;
                NotifyPropertyChanged(() => IsFhrSequential);
                NotifyPropertyChanged(() => AllowFhrParamChange);
                UpdateFhrParameters(SelectedFhrPreset, FhrCurrentStep);
                NotifyPropertyChanged(() => SelectedFhrPreset);
            }
        }

        // BV

        ObservableCollection<CtgLibraryPattern> _BvPresets = new ObservableCollection<CtgLibraryPattern>();

        public ObservableCollection<CtgLibraryPattern> BvPresets
        {
            get { return _BvPresets; }
        }

        ObservableCollection<CtgStep> _bvSteps = new ObservableCollection<CtgStep>();

        public ObservableCollection<CtgStep> BvSteps
        {
            get { return _bvSteps; }
        }

        int _bvCurrentStep;

        public int BvCurrentStep
        {
            get { return _bvCurrentStep; }
            set
            {
                if (_bvCurrentStep == value) return;
                _bvCurrentStep = value;
                _bvStepDoc.paramValue = value;
                NotifyPropertyChanged(() => BvCurrentStep);
            }
        }

        CtgLibraryPattern _selectedBv;

        /// <summary>
        /// The step list is rebuilt whenever Data is non-empty; placeholders, having empty Data,
        /// leave BvSteps unchanged.
        /// </summary>
        public CtgLibraryPattern SelectedBvPreset
        {
            get { return _selectedBv; }
            set
            {
                if (value == _selectedBv) return;
                _selectedBv = value;
                if (_selectedBv != null && !string.IsNullOrEmpty(_selectedBv.Data))
                {
                    UpdatePatternData(_selectedBv.Data, _bvSteps);
                }
                if (_selectedBv != _noBV && _selectedBv != null && !incomingDocChange && ApplyDirectly)
                    _bvPatternDoc.paramValue = _selectedBv.Data;
                NotifyPropertyChanged(() => IsBvSequential);
                NotifyPropertyChanged(() => AllowBvParamChange);
                NotifyPropertyChanged(() => SelectedBvPreset);
            }
        }

        // UA

        ObservableCollection<CtgLibraryPattern> _UaPresets = new ObservableCollection<CtgLibraryPattern>();

        public ObservableCollection<CtgLibraryPattern> UaPresets
        {
            get { return _UaPresets; }
        }

        ObservableCollection<CtgStep> _uaSteps = new ObservableCollection<CtgStep>();

        public ObservableCollection<CtgStep> UaSteps
        {
            get { return _uaSteps; }
        }

        int _uaCurrentStep;

        public int UaCurrentStep
        {
            get { return _uaCurrentStep; }
            set
            {
                if (_uaCurrentStep == value) return;
                _uaCurrentStep = value;
                _uaStepDoc.paramValue = value;
                NotifyPropertyChanged(() => UaCurrentStep);
            }
        }

        CtgLibraryPattern _selectedUa;

        /// <summary>
        /// IsInLabor depends on the UA selection, so it is notified here along with the sequential
        /// and editing flags.
        /// </summary>
        public CtgLibraryPattern SelectedUaPreset
        {
            get { return _selectedUa; }
            set
            {
                if (value == _selectedUa) return;
                _selectedUa = value;
                if (_selectedUa != null && _selectedUa != _noUA)
                {
                    UpdatePatternData(_selectedUa.Data, _uaSteps);
                }
                if (_selectedUa != _noUA && _selectedUa != null && !incomingDocChange && ApplyDirectly)
                    _uaPatternDoc.paramValue = _selectedUa.Data;
                NotifyPropertyChanged(() => IsUaSequential);
                NotifyPropertyChanged(() => AllowUaParamChange);
                NotifyPropertyChanged(() => IsInLabor);
                UpdateUaParameters(SelectedUaPreset, UaCurrentStep);
                NotifyPropertyChanged(() => SelectedUaPreset);
            }
        }

        /// <summary>
        /// A UA preset with a real Id decides by that Id. The custom and placeholder UA entries
        /// both carry Id "Custom", so they defer to the combined preset's Id. Example: UA "Not in
        /// labor" gives false; a custom UA entry with combined "No labor" gives false, and with the
        /// None combined placeholder gives true.
        /// </summary>
        public bool IsInLabor
        {
            get 
            {
                if (SelectedUaPreset == null) return false;
                if (SelectedUaPreset.Id != "Custom")
                    return SelectedUaPreset.Id != "Not in labor";
                return SelectedCombinedPreset.Id != "No labor";
            }
        }

        /// <summary>
        /// The UA baseline is registered but kept out of UaParams; it is exposed through UaTonus
        /// and the tonus combobox instead.
        /// </summary>
        void SetupUaParams()
        {
            SetupDouble("Zalrevel.Response.CTG.UA.Baseline", 15, 0, 100);
            _uaParams.Add(SetupDouble("Zalrevel.Response.CTG.UA.Offset", 0, 0, 100));
            _uaParams.Add(SetupInt("Zalrevel.Response.CTG.UA.Interval", 0, 60, 600));
            _uaParams.Add(SetupInt("Zalrevel.Response.CTG.UA.Duration", 0, 5, 240));
            _uaParams.Add(SetupDouble("Zalrevel.Response.CTG.UA.ContractionHeight", 0, 0, 150));
        }

        ObservableCollection<object> _uaParams = new ObservableCollection<object>();

        public ObservableCollection<object> UaParams
        {
            get { return _uaParams; }
        }

        /// <summary>
        /// This is the same docs entry that DoubleChanged checks by id before calling
        /// UpdateUaTonus.
        /// </summary>
        public CtgDouble_VM UaTonus
        {
            get
            {
                return docs["Zalrevel.Response.CTG.UA.Baseline"].Item3 as CtgDouble_VM;
            }
        }

        ObservableCollection<CtgUaTonus> _uaTonusValues = new ObservableCollection<CtgUaTonus>();

        public ObservableCollection<CtgUaTonus> UaTonusValues
        {
            get { return _uaTonusValues; }
        }

        CtgUaTonus _selectedUaTonus;
        CtgUaTonus _customTonus;

        /// <summary>
        /// Picking a tonus writes its Value into the baseline view model. That goes through
        /// ParameterPropertyChanged, so with ApplyDirectly on it reaches the UA.Baseline doc after
        /// the debounce.
        /// </summary>
        public CtgUaTonus SelectedUaTonus
        {
            get { return _selectedUaTonus; }
            set
            {
                if (value == _selectedUaTonus) return;
                _selectedUaTonus = value;
                if (_selectedUaTonus != null)
                {
                    UaTonus.Value = _selectedUaTonus.Value;
                }
                NotifyPropertyChanged(() => SelectedUaTonus);
            }
        }

        InstantTrend_VM _fhrTrend;

        /// <summary>
        /// Has no equality guard, so every assignment raises a notification.
        /// </summary>
        public InstantTrend_VM FhrTrend
        {
            get { return _fhrTrend; }
            set 
            { 
                _fhrTrend = value; 
                NotifyPropertyChanged(() => FhrTrend); 
            }
        }

        /// <summary>
        /// Creates a trend view model for R_Baby_Ctg, shows it in a non-modal dialog, and closes
        /// that dialog when the view model raises RequestClose.
        /// </summary>
        public void SetupExecute()
        {
            FhrTrend = new InstantTrend_VM(AllResponsesEnum.R_Baby_Ctg);
            IDialog dlg = WindowManager.CreateOldStyleDialog(FhrTrend, false, false, null, null, true);
            FhrTrend.RequestClose += ()=> {
                dlg.Close();
            };
            dlg.Show();
        }

        /// <summary>
        /// Each read builds a new command that runs SetupExecute.
        /// </summary>
        public ICommand SetupCmd
        {
            get { return new RelayCommand((object o) => { SetupExecute(); }); }
        }

        /// <summary>
        /// Will apply selections or send all docs
        /// </summary>
        public void ApplySelections()
        {
            // With a combined preset selected, only the combined pattern doc is written and the
            // method returns, so the baselines are not sent in that case. Otherwise each
            // individual family that is not on its placeholder is written, followed by both
            // baselines. Example: None combined, an FHR preset, and BV and UA placeholders write
            // the FHR doc and the two baselines.
            if (_selectedCombined != _noCombined)
            {
                _combinedPatternDoc.paramValue = _selectedCombined.Data;
                return;
            }
            else
            {
                if (_selectedFhr != _noFHR)
                    _fhrPatternDoc.paramValue = _selectedFhr.Data;
                if (_selectedBv != _noBV)
                    _bvPatternDoc.paramValue = _selectedBv.Data;
                if (_selectedUa != _noUA)
                    _uaPatternDoc.paramValue = _selectedUa.Data;
            }
            (docs["Zalrevel.Response.CTG.FHR.Baseline"].Item2 as ParameterDocValue<int>).paramValue = FhrBaseline.Value;
            (docs["Zalrevel.Response.CTG.UA.Baseline"].Item2 as ParameterDocValue<double>).paramValue = UaTonus.Value;
        }

        bool _isEnabled = true;
        /// <summary>
        /// Has no equality guard, so every assignment raises a notification.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(() => IsEnabled);
            }
        }
    }
}
